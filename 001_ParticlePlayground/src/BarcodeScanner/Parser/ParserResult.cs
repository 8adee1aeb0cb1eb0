namespace BarcodeScanner.Parser
{
	/// <summary>
	/// One decoded code: its format name (such as "QR_CODE") and its text.
	/// </summary>
	public class ParserResult
	{
		public string Type { get; private set; }
		public string Value { get; private set; }

		public ParserResult(string type, string value)
		{
			Type = type;
			Value = value;
		}
	}
}
