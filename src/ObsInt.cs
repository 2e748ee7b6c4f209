/// <summary>
/// An integer value kept for resources and item stats. It converts to int, which is also how
/// DataNode's Get&lt;int&gt;() reads it back (through the implicit operator).
/// </summary>

public struct ObsInt
{
	int mValue;

	public ObsInt (int value) { mValue = value; }

	/// <summary>
	/// The actual value.
	/// </summary>

	public int revealed { get { return mValue; } set { mValue = value; } }

	static public implicit operator int (ObsInt v) { return v.mValue; }

	public override string ToString () { return mValue.ToString(); }
}
