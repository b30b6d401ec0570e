/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace WelbeRel
{
    public class AtomOper
    {
        public AtomOper()
        {
        }
    }
}
