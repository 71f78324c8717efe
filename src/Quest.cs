/// <summary>
/// Plain data for one quest: a numeric type, a target score and display text.
/// </summary>
public class Quest
{
    public int questType;
    public int requiredScore;
    public string questText;

    public Quest(int questTypeId, int score, string text)
    {
        questType = questTypeId;
        requiredScore = score;
        questText = text;
    }
}
