/*
 * Pairs an E_BaloonInformation value with the index of one instance.
 */
namespace hTintwiseStarter
{
    public class BaloonInformation
    { 
        public E_BaloonInformation Info;
        public int InstanceIndex;    
    }
}
