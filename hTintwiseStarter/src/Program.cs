/*
 * Holds a single TranslaterDrv instance in a static field shared internally.
 */
using LorleTor;

namespace hTintwiseStarter
{
  public static class Program
  {
    internal static TranslaterDrv _Translater = new TranslaterDrv();
  }
}
