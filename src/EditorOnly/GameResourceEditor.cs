/*
 * Reads which goods each town produces from a config grid and keeps the result on an editor
 * component. Load takes a node whose children are rows, one per town, and reads each child's name
 * as a string of at least 23 characters, one per good in field order, where a lowercase 'x' marks
 * a good as produced. The caller's array is replaced through the ref parameter and filled with one
 * TownResources entry per row.
 */
using UnityEngine;
using TNet;

namespace EditorOnly
{
	[System.Serializable]
	public class TownResources
	{
		public bool granite = true;
		public bool lumber = true;
		public bool iron = true;
		public bool coal = true;
		public bool glass = true;
		public bool tools = true;

		public bool crafts = true;
		public bool gems = true;
		public bool fish = true;
		public bool meat = true;
		public bool wheat = true;
		public bool produce = true;

		public bool spices = true;
		public bool rice = true;
		public bool salt = true;
		public bool tobacco = true;
		public bool fur = true;

		public bool leather = true;
		public bool wool = true;
		public bool silk = true;
		public bool cotton = true;
		public bool incense = true;
		public bool snakeskins = true;

		/// <summary>
		/// Must equal the number of flags and the highest character index read below plus one.
		/// </summary>
		public const int count = 23;

		static public void Load (DataNode node, ref TownResources[] resources)
		{
			// On a null or empty node the caller's array is left untouched.
			if (node == null || node.children.size == 0)
			{
				Debug.LogError("No nodes to work with");
				return;
			}

			// The array is replaced before any row is checked, so a short row that triggers the
			// early return leaves that row's entry and all later entries null.
			resources = new TownResources[node.children.size];

			for (int i = 0; i < node.children.size; ++i)
			{
				DataNode row = node.children[i];

				// Characters beyond index 22 are ignored.
				if (row.name.Length < count)
				{
					Debug.LogError("At least 23 characters expected in the Production section of the Config file");
					return;
				}

				TownResources res = new TownResources();

				resources[i] = res;
				// Any character other than 'x' gives false, so a row starting "x-x" gives granite
				// true, lumber false and iron true.
				res.granite  = row.name[0]  == 'x';
				res.lumber   = row.name[1]  == 'x';
				res.iron     = row.name[2]  == 'x';
				res.coal     = row.name[3]  == 'x';
				res.glass    = row.name[4]  == 'x';
				res.tools    = row.name[5]  == 'x';
				res.crafts   = row.name[6]  == 'x';
				res.gems     = row.name[7]  == 'x';
				res.fish     = row.name[8]  == 'x';
				res.meat     = row.name[9]  == 'x';
				res.wheat    = row.name[10] == 'x';
				res.produce  = row.name[11] == 'x';
				res.spices   = row.name[12] == 'x';
				res.rice     = row.name[13] == 'x';
				res.salt     = row.name[14] == 'x';
				res.tobacco  = row.name[15] == 'x';
				res.fur      = row.name[16] == 'x';
				res.leather  = row.name[17] == 'x';
				res.wool     = row.name[18] == 'x';
				res.silk     = row.name[19] == 'x';
				res.cotton   = row.name[20] == 'x';
				res.incense  = row.name[21] == 'x';
				res.snakeskins=row.name[22] == 'x';
			}
		}
	}

	public class GameResourceEditor : MonoBehaviour
	{
		public TownResources[] resources;
	}
}
