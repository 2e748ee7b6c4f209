// Stand-in for the Anti-Cheat Toolkit's ObscuredInt: an int kept in memory (plainly here).
namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// Int that converts to and from int.
	/// </summary>

	[System.Serializable]
	public struct ObscuredInt
	{
		int mValue;

		ObscuredInt (int value) { mValue = value; }

		static public implicit operator ObscuredInt (int value) { return new ObscuredInt(value); }
		static public implicit operator int (ObscuredInt value) { return value.mValue; }

		public override string ToString () { return mValue.ToString(); }
	}
}
