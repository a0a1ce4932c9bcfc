/// <summary>
/// A row of a list whose entries are laid out one after another (SampleRankData is one).
/// </summary>
public interface IContinuousListData
{
}
