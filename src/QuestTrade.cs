/// <summary>
/// Trade quest. All of its behaviour comes from the base quest.
/// </summary>

public class QuestTrade : Quest
{
}
