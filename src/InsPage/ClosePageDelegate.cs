/*
 * Declares ClosePageDelegate, a callback type taking no arguments and returning nothing.
 */
namespace InsMan.InsPage
{
    public delegate void ClosePageDelegate();
}
