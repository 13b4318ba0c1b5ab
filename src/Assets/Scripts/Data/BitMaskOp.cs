/// <summary>
/// Bit operations on int masks.
/// </summary>
public static class BitMaskOp {

  public static int Set(int mask, int bits) {
    return mask | bits;
  }

  public static bool AreAnySet(int mask, int bits) {
    return (mask & bits) != 0;
  }

  public static bool AreAllSet(int mask, int bits) {
    return (mask & bits) == bits;
  }

}
