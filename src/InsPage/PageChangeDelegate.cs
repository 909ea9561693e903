/*
 * Declares PageChangeDelegate, a void callback type receiving a single int argument, pageNo.
 */
namespace InsMan.InsPage
{
    public delegate void PageChangeDelegate(int pageNo);
}
