namespace msclr
{
	struct _detail_class
	{	// dummy struct in anticipation for a _detail_class being created...

		public struct dummy_struct
		{
			public static readonly string dummy_string = "";
		}

		/* made static global for anticipated usage */
		public static string _safe_true = dummy_struct.dummy_string;
		/// <summary>
		/// Unlike _safe_true, which holds the empty dummy string, this one stays null.
		/// </summary>
		public static string _safe_false = null;
	}
}
