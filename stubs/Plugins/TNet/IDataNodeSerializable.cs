// Stand-in for TNet's IDataNodeSerializable: objects that write themselves into a DataNode.
namespace TNet
{
/// <summary>
/// An object that writes and reads itself as DataNode children.
/// </summary>

public interface IDataNodeSerializable
{
	/// <summary>Write the object into the node.</summary>
	void Serialize (DataNode node);

	/// <summary>Read the object from the node.</summary>
	void Deserialize (DataNode node);
}
}
