// Stand-in for NGUI's ByteReader: reads text lines and CSV rows from bytes.
using System.Text;

/// <summary>
/// Reads UTF-8 lines and comma-separated rows from a byte array.
/// </summary>

public class ByteReader
{
	string mText;
	int mOffset = 0;

	public ByteReader (byte[] bytes)
	{
		mText = (bytes != null) ? Encoding.UTF8.GetString(bytes) : "";
		if (mText.Length > 0 && mText[0] == '\uFEFF') mText = mText.Substring(1);
	}

	/// <summary>
	/// Whether there is more to read.
	/// </summary>

	public bool canRead { get { return mOffset < mText.Length; } }

	/// <summary>
	/// Next line without its line end, or null at the end.
	/// </summary>

	public string ReadLine ()
	{
		if (mOffset >= mText.Length) return null;
		int end = mText.IndexOf('\n', mOffset);
		if (end < 0) end = mText.Length;
		string line = mText.Substring(mOffset, end - mOffset).TrimEnd('\r');
		mOffset = end + 1;
		return line;
	}

	/// <summary>
	/// Next non-empty CSV row: fields split by commas, quoted fields may hold commas,
	/// doubled quotes and line breaks. Null at the end.
	/// </summary>

	public BetterList<string> ReadCSV ()
	{
		string line = ReadLine();
		while (line != null && line.Length == 0) line = ReadLine();
		if (line == null) return null;

		BetterList<string> row = new BetterList<string>();
		StringBuilder sb = new StringBuilder();
		bool quoted = false;

		for (int i = 0; ; ++i)
		{
			if (i >= line.Length)
			{
				if (!quoted) break;
				string next = ReadLine();
				if (next == null) break;
				sb.Append('\n');
				line = next;
				i = -1;
				continue;
			}

			char ch = line[i];

			if (quoted)
			{
				if (ch == '"')
				{
					if (i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); ++i; }
					else quoted = false;
				}
				else sb.Append(ch);
			}
			else if (ch == '"') quoted = true;
			else if (ch == ',')
			{
				row.Add(sb.ToString());
				sb.Length = 0;
			}
			else sb.Append(ch);
		}
		row.Add(sb.ToString());
		return row;
	}
}
