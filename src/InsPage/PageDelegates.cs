/*
 * Callback signatures for page navigation and shutdown; only PageChangeDelegate carries an
 * argument, the target page number.
 */
namespace InsMan.InsPage
{
    public delegate void ClosePageDelegate();

    public delegate void HiddenPageDelegate();

    public delegate void HomeDelegate();

    public delegate void NextPageDelegate();

    public delegate void PageChangeDelegate(int pageNo);

    public delegate void PrevPageDelegate();

    public delegate void ShutdownDelegate();
}
