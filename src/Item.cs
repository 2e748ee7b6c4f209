/// <summary>
/// Item quality values used by the award commands (MyPlayer.GiveAward takes 12 to 15).
/// </summary>

static public class Item
{
	public const int Award2 = (int)PlayerItem.Quality.Mythic;
	public const int Award3 = (int)PlayerItem.Quality.Epic;
	public const int Award4 = (int)PlayerItem.Quality.Legendary;
	public const int Award5 = (int)PlayerItem.Quality.Unique;
}
