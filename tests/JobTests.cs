using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene and frame loop are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// The game after its first frame: one crystal dropped at the right spawn, no more to come.
    /// </summary>
    internal static Game Start()
    {
        var game = new Game();
        game.Frame();
        game.machine.crystalsLeft = 0;
        return game;
    }

    [Fact]
    public void StartsRoundOne()
    {
        var game = new Game();
        game.Frame();
        game.Frame();
        Machine machine = game.machine;
        Assert.True(machine.playing);
        Assert.Equal(1, machine.level);
        Assert.Equal(0, (int)machine.points);
        Assert.InRange((int)machine.needPoints, 6, 24);
        Assert.InRange(machine.crystalsLeft + game.Crystals.Length, 13, 34);
        Assert.False(machine.menu.activeSelf);
        Assert.All(new[] { machine.slotCr1, machine.slotCr2, machine.slotCr3 }, s => Assert.NotNull(s.currentBall));
        Assert.True(game.exit.activeSelf);
        game.Wait(0.7);
        Assert.False(game.exit.activeSelf);
    }

    [Fact]
    public void PointerDownSplitsACrystal()
    {
        var game = Start();
        game.Crystals[0].multiplier = 5;
        game.PointerDown(game.Crystals[0]);
        game.Frame();
        Assert.Equal(2, game.Crystals.Length);
        Assert.All(game.Crystals, c => Assert.Equal((1.0, 5), (System.Math.Round(c.transform.localScale.x, 3), (int)c.multiplier)));
    }
}
