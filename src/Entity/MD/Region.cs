/*
 * A region is a party and adds nothing beyond Code and Name.
 */
namespace com.Daldezo.Entity.MD
{
    public class Region : Party
    {
    }
}
