// The read state of chart labels: SaveData.PutLabel writes 2 for a label read in secret mode.
public class ChartDB
{
	public class Data
	{
		public enum SecretTypeEnum
		{
			StubbornInsistence = 2
		}
	}
}
