/*
 * Writable PLC area that supplies write arguments alongside its address description.
 */
namespace VelvoVex{
    public interface IOmronWriteableArea : IOmronGetAddress{
        OmronWriteAreaArgs GetWriteAreaArgs();
    }
}
