// Stand-in for TNet's IBinarySerializable: objects that write themselves to a binary stream.
using System.IO;

namespace TNet
{
/// <summary>
/// An object that writes and reads itself in binary form.
/// </summary>

public interface IBinarySerializable
{
	/// <summary>Write the object.</summary>
	void Serialize (BinaryWriter writer);

	/// <summary>Read the object.</summary>
	void Deserialize (BinaryReader reader);
}
}
