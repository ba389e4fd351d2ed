namespace component
{
	/// <summary>
	/// The sign characters a SpriteSheet draws before a number.
	/// </summary>
	public static class Sign
	{
		public static string Positive()
		{
			return "+";
		}

		public static string Negative()
		{
			return "-";
		}
	}
}
