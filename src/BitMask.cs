public static class BitMask
{
	public static bool IsSet(int mask, int bit)
	{
		return (mask & (1 << bit)) != 0;
	}

	public static int SetAt(int mask, int bit)
	{
		return mask | (1 << bit);
	}

	public static int UnsetAt(int mask, int bit)
	{
		return mask & ~(1 << bit);
	}
}
