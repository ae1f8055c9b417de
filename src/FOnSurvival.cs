/// <summary>
/// The information that the survival match server and the player exchange.
/// </summary>
public class FOnSurvival
{
	public class SurvivalStartInformation
	{
		public float satellitePower;
	}

	public class PlayerAddScoreInformation
	{
		public int Score;
		public bool IsHeadshot;
	}

	public class CompetitorScoreInformation
	{
		public int wave;
		public int numberOfWins;
	}

	public class SurvivalFinishInformation
	{
		public bool win;
		public int myScore;
		public int headshot;
		public int yourWave;
		public int yourNumberOfWins;
	}
}
