/*
 * Declares NextPageDelegate, a callback type taking no arguments and returning nothing.
 */
namespace InsMan.InsPage
{
    public delegate void NextPageDelegate();
}
