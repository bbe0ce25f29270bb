using System.IO;
using UnityEngine;
using Xunit;

public class SmokeTests
{
	[Fact]
	public void NewGameReachesTheStory()
	{
		using (var game = new GameDriver())
		{
			game.NewGame();
			game.Wait(3);
			Assert.Equal("MainScene", game.Scene);
			Assert.NotEmpty(game.Texts);
		}
	}
}
