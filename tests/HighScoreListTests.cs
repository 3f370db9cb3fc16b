using Xunit;

public class HighScoreListTests {
    [Fact]
    public void ARankingListKeepsOnlyEachPlayersBest() {
        HighScoreList list = new HighScoreList();
        list.ListType = HighScoreList.HighScoreListType.RankingList;
        list.Add("a", "Anna", 10f);
        list.Add("b", "Bert", 20f);
        Assert.Equal(0, list.Add("a", "Anna", 30f));
        Assert.Null(list.Add("a", "Anna", 5f));
        Assert.Equal(2, list.Count);
        Assert.Equal("a", list.GetPlayerId(0));
        Assert.Equal(30f, list.GetScore(0));
        Assert.Equal("b", list.GetPlayerId(1));
    }
}
