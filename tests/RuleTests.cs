/*
 * Tests a game fixture by driving it through simulated input, frames, landings, round calls and
 * collisions, then checking the crystal list, the machine's points, difficulty and points text.
 * Each test starts its own game through JobTests.Start, so tests share no state. Within a test,
 * the steps must run in order because each assertion depends on the frames run before it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void SmallBlockedAndScoredCrystalsDoNotSplit()
    {
        var game = JobTests.Start();
        // The started game already holds one crystal ahead of these four, which is why the final
        // check skips the first entry of game.Crystals.
        var kept = new[] { "Crystal", "Crystal", "Crystal", "Crystal" }.Select(p => JobTests.Spawn(game, p)).ToArray();
        // Each of the next three crystals carries one blocking flag, while kept[0] is only shrunk
        // below full scale.
        kept[1].isPepel = true;
        kept[2].cantClick = true;
        kept[3].isChecked = true;
        // The mouse is held and one frame runs before any pointer events, so the clicks happen
        // during a held press.
        Input.mousePosition = new Vector3(9, 9);
        Input.mouseHeld = true;
        game.Frame();
        kept[0].transform.localScale = new Vector3(0.8f, 0.8f);
        foreach (var crystal in kept)
        {
            game.PointerDown(crystal);
            game.PointerClick(crystal);
            game.PointerMove(crystal);
        }
        game.Frame();
        // Sequence equality fails if any crystal was added, removed or reordered, so no split may
        // have happened.
        Assert.Equal(kept, game.Crystals.Skip(1));
    }

    [Fact]
    public void RoundsScoreOnlySmallPiecesAndGrowHarder()
    {
        var game = JobTests.Start();
        Machine machine = game.machine;
        var whole = game.Crystals[0];
        whole.transform.localScale = new Vector3(1, 1);
        machine.points = 5;
        game.Land(whole);
        var target = machine.needPoints;
        machine.StartRound();
        // Landing a full-scale crystal added nothing to the points, and StartRound left needPoints
        // as it was after the landing.
        Assert.Equal((5, target), ((int)machine.points, machine.needPoints));
        for (int i = 0; i < 21; i++)
            machine.EndRound();
        var piece = JobTests.Spawn(game, "Crystal");
        piece.transform.localScale = new Vector3(0.5f, 0.5f);
        game.Land(piece);
        Assert.Equal(5, (int)machine.points);
        // After 21 EndRound calls, difficulty must be exactly 2^24 = 16777216.
        Assert.Equal(1 << 24, (int)machine.difficulty);
    }

    [Fact]
    public void ThePointsTextShortensABillion()
    {
        var game = JobTests.Start();
        Machine machine = game.machine;
        machine.needPoints = 2000000000;
        machine.points = 5;
        game.Frame();
        // Values of 2,000,000,000 and above appear as a mantissa with two decimals, while 5 stays
        // plain.
        Assert.Equal("5/2.00e9", machine.pointsText.text);
        machine.points = 1230000000;
        game.Frame();
        Assert.Equal("1.23e9/2.00e9", machine.pointsText.text);
        machine.EndRound();
        game.Frame();
        // Once the round ends, the text drops the "/target" part.
        Assert.Equal("1.23e9", machine.pointsText.text);
    }

    [Fact]
    public void CollisionsCutBreakFreezeEatWashSmileAndDestroy()
    {
        var game = JobTests.Start();
        CrystalObj a = null, b = null;
        // Crystals a and b collide and a frame runs: the names of the crystals that appeared, and
        // whether a is gone.
        string Collide()
        {
            var before = game.Crystals;
            game.Hit(a, b);
            game.Frame();
            var after = game.Crystals;
            return string.Join(" ", after.Except(before).Select(c => c.gameObject.name).Append(after.Contains(a) ? "a stays" : "a gone"));
        }
        void New(string first = "Crystal", string second = "Crystal")
        {
            a = JobTests.Spawn(game, first);
            b = JobTests.Spawn(game, second);
        }
        // An unconfigured destroyed crystal yields two clones of the Crystal prefab, named with a
        // doubled "(Clone)".
        string pieces = "Crystal(Clone)(Clone) Crystal(Clone)(Clone) a gone";

        New();
        a.cut = game.prefabs["Steam"];
        b.sharp = true;
        Assert.Equal("Steam(Clone) Steam(Clone) a gone", Collide());
        New();
        a.isBreakable = true;
        // All rarities share one prefab, so the result does not depend on which rarity is picked.
        a.brokenNormal = a.brokenRare = a.brokenEpic = a.brokenLegendary = new[] { game.prefabs["Water"] };
        b.isBreaking = true;
        Assert.Equal("Water(Clone) a gone", Collide());
        New();
        a.SpecialTag = "Vortex";
        b.isFreezed = true;
        var water = JobTests.Spawn(game, "Water");
        // Water touches frozen b first, and the check at 105 expects water to stay unfrozen while
        // a freezes and turns white.
        game.Hit(water, b);
        Assert.Equal("a stays", Collide());
        Assert.Equal((true, Color.white, false), (a.isFreezed, a.spr.color, water.isFreezed));
        New();
        a.isEat = true;
        a.multiplier = 5;
        b.isFood = true;
        b.giveMult = 3;
        Assert.Equal("a stays", Collide());
        // The multiplier becomes 5 * 3 = 15, and a grows to a scale of 2.003.
        Assert.Equal((15, 2.003), ((int)a.multiplier, System.Math.Round(a.transform.localScale.x, 4)));
        Assert.DoesNotContain(b, game.Crystals);
        New("Crystal", "Water");
        a.isWashable = true;
        a.washed = game.prefabs["Fish"];
        Assert.Equal("Fish(Clone) a gone", Collide());
        New();
        a.smileBall = game.prefabs["Lava"];
        b.isSmiled = true;
        Assert.Equal("Lava(Clone) a gone", Collide());
        New();
        a.isDestroyOnCollision = true;
        a.onDestroy = new[] { game.prefabs["Ice"] };
        Assert.Equal("Ice(Clone) a gone", Collide());
        New();
        a.isDestroyOnCollision = true;
        Assert.Equal(pieces, Collide());
        New();
        // Giving b a mass equal to a.maxWeight alone must split a into two pieces.
        b.GetComponent<Rigidbody2D>().mass = a.maxWeight;
        Assert.Equal(pieces, Collide());
    }
}
