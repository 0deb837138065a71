/*
 * Book type request modes 1 and 2; no member is 0, the default value.
 */
namespace TelneNex
{
    public enum RequestBooktypeMode
    {
          
        SwitchToNewBook=1,
        RegisterSelectBook=2

    }
}
