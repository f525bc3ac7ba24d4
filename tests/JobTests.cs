/*
 * xUnit tests that each build a fresh Game, whose constructor clears the shared scene, then step
 * it with Frame(deltaTime) for exact engine time or with Wait for real-time runs. They drive it
 * through Game's pointer, contact, mouse and button helpers and assert on Machine, slot and
 * CrystalObj state. Most begin from Start, which has run one frame and stopped further drops, and
 * add crystals with Spawn.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene and frame loop are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    // The game after its first frame: one crystal dropped at the right spawn, no more to come.
    internal static Game Start()
    {
        var game = new Game();
        game.Frame();
        // No more drops, so crystal counts come only from the first drop and what each test
        // spawns.
        game.machine.crystalsLeft = 0;
        return game;
    }

    internal static CrystalObj Spawn(Game game, string prefab)
    {
        // A live copy named with (Clone), at the prefab's position, the origin, and already sent
        // Awake.
        return Object.Instantiate(game.prefabs[prefab]).GetComponent<CrystalObj>();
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
        // At level 1 the target is expected in 6..24, and the first drop plus those still to come
        // in 13..34.
        Assert.InRange((int)machine.needPoints, 6, 24);
        Assert.InRange(machine.crystalsLeft + game.Crystals.Length, 13, 34);
        Assert.False(machine.menu.activeSelf);
        Assert.All(game.Slots, s => Assert.NotNull(s.currentBall));
        var preview = machine.slotCr1.currentBallReally;
        var sprite = preview.GetComponent<SpriteRenderer>();
        Assert.Null(preview.GetComponent<CrystalObj>());
        // The preview is a display copy: kinematic, scale 2, sorting layer UI at order 11, with no
        // CrystalObj.
        Assert.Equal((RigidbodyType2D.Kinematic, 2f, "UI", 11), (preview.GetComponent<Rigidbody2D>().bodyType, preview.transform.localScale.x, sprite.sortingLayerName, sprite.sortingOrder));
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
        // A scale-2 crystal with multiplier 5 splits into two pieces of scale 1.0, each keeping
        // multiplier 5.
        Assert.All(game.Crystals, c => Assert.Equal((1.0, 5), (System.Math.Round(c.transform.localScale.x, 3), (int)c.multiplier)));
    }

    [Fact]
    public void DropsRightThenLeftUntilTheCountRunsOut()
    {
        var game = new Game();
        game.Frame();
        game.machine.crystalsLeft = 1;
        Assert.Equal(3, game.Crystals.Single().transform.position.x);
        // With secondsInterval 0.5, 0.25 s brings no drop and 0.5 s in total brings the second at
        // x = -3; crystalsLeft was 1, so a further 1 s adds none.
        game.Frame(0.25f);
        Assert.Single(game.Crystals);
        game.Frame(0.25f);
        Assert.Equal(-3, game.Crystals[1].transform.position.x);
        game.Frame(1);
        Assert.Equal(2, game.Crystals.Length);
    }

    [Fact]
    public void ClickMoveWithTheButtonAndTheCursorSplit()
    {
        var game = Start();
        var moved = Spawn(game, "Crystal");
        var touched = Spawn(game, "Crystal");
        touched.transform.position = new Vector3(-3, 4);
        game.PointerClick(game.Crystals[0]);
        Input.mousePosition = touched.transform.position;
        Input.mouseHeld = true;
        game.Frame();
        game.PointerMove(moved);
        game.Frame();
        // Expected: the clicked, the cursor-touched and the moved crystal each split in two,
        // giving six pieces of scale 1.
        Assert.Equal(6, game.Crystals.Length);
        Assert.All(game.Crystals, c => Assert.Equal(1, c.transform.localScale.x, 3));
    }

    [Fact]
    public void TheCursorFollowsTheMouseAndTouchesOnlyWhileHeld()
    {
        var game = Start();
        Input.mousePosition = new Vector3(2, 3);
        Input.mouseHeld = true;
        game.Frame();
        var cursor = game.cursorClick.cursor.transform.position;
        Assert.Equal((2f, 3f, true), (cursor.x, cursor.y, game.cursorClick.circle.enabled));
        Input.mouseHeld = false;
        game.Frame();
        Assert.False(game.cursorClick.circle.enabled);
    }

    [Fact]
    public void APieceLandingOnTheBlockScores()
    {
        var game = Start();
        var piece = game.Crystals[0];
        piece.multiplier = 3;
        piece.price = 2;
        piece.transform.localScale = new Vector3(0.9f, 0.9f);
        game.Land(piece);
        // Expected points: multiplier 3 × price 2 = 6, with the piece marked as scored.
        Assert.Equal((6, true), ((int)game.machine.points, piece.isChecked));
    }

    [Fact]
    public void ThePointsTextShowsTheTargetOnlyInARound()
    {
        var game = Start();
        Machine machine = game.machine;
        machine.points = 3;
        game.Frame();
        Assert.Equal("3/" + machine.needPoints, machine.pointsText.text);
        machine.points = machine.needPoints;
        game.Frame();
        // Mid-round the text reads points/target, such as 3/12; once the target is reached, only
        // the target shows.
        Assert.Equal(machine.needPoints.ToString(), machine.pointsText.text);
    }

    [Fact]
    public void ReachingTheTargetEndsTheRound()
    {
        var game = Start();
        Machine machine = game.machine;
        var previews = game.Slots.Select(s => s.currentBallReally).ToArray();
        machine.points = machine.needPoints;
        game.Frame();
        // Reaching the target stops play, raises level and difficulty to 2, shows the menu and
        // replaces every slot preview.
        Assert.Equal((false, 2, 2, true), (machine.playing, machine.level, (int)machine.difficulty, machine.menu.activeSelf));
        Assert.All(game.Slots, s => Assert.DoesNotContain(s.currentBallReally, previews));
    }

    [Fact]
    public void TheMenuAddsAnOfferOnceAndStartsTheNextRound()
    {
        var game = Start();
        Machine machine = game.machine;
        machine.points = machine.needPoints;
        game.Frame();
        var offer = machine.slotCr1.currentBall;
        var preview = machine.slotCr1.currentBallReally.GetComponent<SpriteRenderer>();
        game.Press("add1");
        game.Press("add1");
        game.Frame();
        // The second press adds nothing more: crystals holds the starting prefab and the offer
        // once, and the offer's preview sprite is gone.
        Assert.Equal(new[] { game.prefabs["Crystal"], offer }, machine.crystals);
        Assert.DoesNotContain(preview, Object.FindObjectsOfType<SpriteRenderer>());
        game.Press("start");
        Assert.True(machine.playing);
        // The level 2 target is expected in 48..192, eight times the level 1 range.
        Assert.InRange((int)machine.needPoints, 48, 192);
    }

    [Fact]
    public void CrystalsShrinkFasterOnceScoredVanishAndSpawn()
    {
        var game = Start();
        var plain = game.Crystals[0];
        var scored = Spawn(game, "Crystal");
        scored.isChecked = true;
        // Gives the spawned crystal its Start before breaking is set.
        game.Frame();
        plain.breaking = scored.breaking = 0.01f;
        game.Frame(1);
        Assert.Equal(2 - 0.015f, plain.transform.localScale.x, 4);
        // Over one 1 s frame with breaking 0.01, the scored crystal shrinks by 0.045 and the plain
        // one by 0.015, three times as much.
        Assert.Equal(2 - 0.045f, scored.transform.localScale.x, 4);
        plain.transform.localScale = new Vector3(0.01f, 0.01f);
        var spawner = Spawn(game, "Crystal");
        spawner.spawn = game.prefabs["Water"];
        spawner.intervalSpawn = 1;
        game.Frame();
        Assert.DoesNotContain(plain, game.Crystals);
        game.Frame(0.6f);
        Assert.Single(game.Crystals, c => c.isWater);
        // With intervalSpawn 1, one Water is expected after the next 0.6 s frame and two after
        // another.
        game.Frame(0.6f);
        Assert.Equal(2, game.Crystals.Count(c => c.isWater));
    }

    [Fact]
    public void AFrozenCrystalTurnsBlueThenBreaksInThree()
    {
        var game = Start();
        var ice = Spawn(game, "Ice");
        game.Frame();
        Assert.Equal(Color.blue, ice.spr.color);
        game.Frame(3);
        Assert.DoesNotContain(ice, game.Crystals);
        var copies = game.Crystals.Where(c => c.price == 12).ToArray();
        Assert.Equal(3, copies.Length);
        // Ice turns blue, then after a 3 s frame is replaced by three pieces of price 12 and scale
        // 2/3, a third of its scale 2.
        Assert.All(copies, c => Assert.Equal(2 / 3f, c.transform.localScale.x, 3));
    }

    [Fact]
    public void FishEatsWaterLavaBurnsAndBoilsWater()
    {
        var game = Start();
        var crystal = game.Crystals[0];
        var fish = Spawn(game, "Fish");
        var water = Spawn(game, "Water");
        var lava = Spawn(game, "Lava");
        var boiled = Spawn(game, "Water");
        game.Hit(fish, water);
        game.Hit(crystal, lava);
        game.Hit(boiled, lava);
        game.Frame();
        // Fish eating water leaves multiplier 3; lava marks the crystal it hits as laved, one more
        // laved, fireble crystal of scale 1 and one steam appear, and both waters are gone.
        Assert.Equal(3, (int)fish.multiplier);
        Assert.True(crystal.isLaved);
        var half = Assert.Single(game.Crystals, c => c.isLaved && c.isFireble && c != crystal);
        Assert.Equal(1, half.transform.localScale.x, 2);
        Assert.Single(game.Crystals, c => c.isPar);
        Assert.DoesNotContain(water, game.Crystals);
        Assert.DoesNotContain(boiled, game.Crystals);
    }

    [Fact]
    public void TheExitTakesCrystalsAtTheBlockAway()
    {
        var game = Start();
        var piece = game.Crystals[0];
        piece.transform.localScale = new Vector3(0.9f, 0.9f);
        piece.transform.position = game.block.transform.position;
        game.Frame();
        // After one frame at the block's height the piece is on layer 10; it is still there after
        // 2.5 s and gone after 0.7 s more.
        Assert.Equal(10, piece.gameObject.layer);
        game.Wait(2.5);
        Assert.Contains(piece, game.Crystals);
        game.Wait(0.7);
        Assert.DoesNotContain(piece, game.Crystals);
    }
}
