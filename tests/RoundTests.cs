/*
 * Plays loaded games frame by frame through Game.Play and checks how rounds run: a timeout or a
 * school arrival turns the player into a ghost that replays its recorded poses, and a saved
 * recording reloads as a ghost. The tests also check movement, camera and arrow placement, jump
 * spacing and the animator parameters. Each test gets SceneTest's fresh data folder, so a
 * recording saved under one Game.Load is found by the next Load in the same test. Landed plays
 * idle frames until the player stands, and PlayUntilGhosts advances single frames until enough
 * ghosts exist. Each frame adds Time.fixedDeltaTime, 0.02, to Time.time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RoundTests : SceneTest
{
    /// <summary>
    /// Keeps x and z, so the result's y is world z. Checks built on it ignore height.
    /// </summary>
    static Vector2 Ground(Vector3 v) => new Vector2(v.x, v.z);

    /// <summary>The game with its player standing on the ground.</summary>
    static Game Landed(Action<Game> setup = null)
    {
        // Forty idle frames are 0.8 of game time, and the assert requires the spawned player to
        // have landed by then.
        Game game = Game.Load(setup);
        game.Play(40, 0, 0, 0, 0, false);
        Assert.True(game.Player.isGrounded);
        return game;
    }

    static void PlayUntilGhosts(Game game, int ghosts)
    {
        // Steps one frame at a time until the ghost count is reached, capped at 5000 frames (100
        // of game time) so a round that never ends cannot hang the test.
        for (int i = 0; i < 5000 && game.Ghosts.Count < ghosts; i++) game.Play(1, 0, 0, 0, 0, false);
    }

    [Fact]
    public void TimedOutRoundIsSavedAndReplaysAsAGhostInTheNextRun()
    {
        Game game = Game.Load(g => g.controller.GetComponent<Controller>().TIMER = 1);
        game.Play(20, 1, 0, 10, 0, false);
        PlayUntilGhosts(game, 1);
        PeonController.PartitionInput[] poses = game.Ghosts[0].GetComponent<PeonController>().DATA.PARTITION.ToArray();
        Vector3 origin = game.Ghosts[0].GetComponent<PeonController>().DATA.ORIGIN.position;
        Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "saved-peons"), "*.peon"));

        // Loading again on the same data folder finds the .peon file saved above, so the new run
        // starts with it as its only ghost, placed at the recorded origin.
        game = Game.Load();
        PeonController ghost = Assert.Single(game.Ghosts).GetComponent<PeonController>();
        Assert.Equal(origin, ghost.DATA.ORIGIN.position);
        foreach (PeonController.PartitionInput pose in poses)
        {
            game.Play(1, 0, 0, 0, 0, false);
            // On each frame the ghost must stand on the next recorded pose in x and z. Rotation is
            // compared through its ToString text.
            Assert.Equal(Ground(pose.position), Ground(ghost.transform.position));
            Assert.Equal(pose.rotation.ToString(), ghost.transform.rotation.ToString());
        }
    }

    [Fact]
    public void TimeoutTurnsThePlayerIntoAGhostAndSpawnsANewOne()
    {
        Game game = Game.Load(g => g.controller.GetComponent<Controller>().TIMER = 1);
        PeonController first = game.Player;

        // Sixty frames advance Time.time by 1.2, with the second input held, and the round must
        // time out with TIMER at 1.
        game.Play(60, 1, 0, 0, 0, false);

        GameObject ghost = Assert.Single(game.Ghosts);
        Assert.Same(first.gameObject, ghost);
        Assert.NotSame(first, game.Player);
        Assert.Equal(Ground(first.DATA.PARTITION[10].position), Ground(ghost.transform.position));
        // A timed-out round adds no point to the score.
        Assert.Equal("000", game.controller.GetComponent<Controller>().SCORE_TEXT.text);
    }

    [Fact]
    public void VerticalMovesForwardAndMouseXTurnsWithTheCameraBehindAndTheArrowOver()
    {
        Game game = Landed();
        PeonController player = game.Player;
        Vector3 before = player.transform.position;

        game.Play(1, 1, 0, 0, 0, false);
        Vector2 step = Ground(player.transform.position) - Ground(before);
        Assert.Equal(0, step.x, 4);
        // Ground puts world z into y. One frame at 10 units a second over 0.02 gives a step of 0.2
        // straight along z, with no sideways drift.
        Assert.Equal(10 * 0.02f, step.y, 4);

        game.Play(1, 0, 0, 90, 0, false);
        // A fourth input of 90 in one frame must turn the player from +z to face +x.
        Assert.Equal(1, player.transform.forward.x, 4);
        Transform camera = game.controller.GetComponentInChildren<Camera>().transform;
        Vector3 toPlayer = player.transform.position - camera.position;
        // The camera must sit about 10 units from the player, behind it along its forward and
        // looking at it. The arrow must sit over the player's x and z, 2.5 to 3.5 units higher.
        Assert.InRange(toPlayer.magnitude, 9.5f, 10.5f);
        Assert.True(Vector3.Dot(toPlayer.normalized, player.transform.forward) > 0.9f);
        Assert.True(Vector3.Dot(camera.forward, toPlayer.normalized) > 0.99f);
        Vector3 arrow = game.controller.GetComponent<Controller>().ARROW.transform.position;
        Assert.Equal(Ground(player.transform.position), Ground(arrow));
        Assert.InRange(arrow.y - player.transform.position.y, 2.5f, 3.5f);
    }

    [Fact]
    public void JumpsOnlyWhenGroundedAndNotWithinTheMinimumInterval()
    {
        Game game = Landed();
        Controller controller = game.controller.GetComponent<Controller>();
        var jumps = new List<float>();
        for (int i = 0; i < 30; i++)
        {
            game.Play(1, 0, 0, 0, 0, true);
            // JUMP_TIMESTAMP is read by reflection, and each new value counts as a new jump.
            // Holding jump for 30 frames (0.6) must give exactly one jump, and the player is still
            // airborne afterwards.
            float stamp = Private<float>(controller, "JUMP_TIMESTAMP");
            if (!jumps.Contains(stamp)) jumps.Add(stamp);
        }
        Assert.Single(jumps);
        Assert.False(game.Player.isGrounded);

        // A jump too low to leave the ground for long lands within the interval.
        game = Landed(g => g.controller.GetComponent<Controller>().JUMP = 0.5f);
        controller = game.controller.GetComponent<Controller>();
        jumps.Clear();
        for (int i = 0; i < 60; i++)
        {
            game.Play(1, 0, 0, 0, 0, true);
            float stamp = Private<float>(controller, "JUMP_TIMESTAMP");
            // A stamp of 0 is the field's value before any jump, so it is skipped.
            if (stamp != 0 && !jumps.Contains(stamp)) jumps.Add(stamp);
        }
        // Sixty frames span 1.2. With at least 0.25 between jumps, stamps at relative times 0,
        // 0.25, 0.5, 0.75 and 1.0 are the most that fit, hence at most 5. The 1e-4 slack covers
        // float error in the summed Time.time.
        Assert.InRange(jumps.Count, 2, 5);
        for (int i = 1; i < jumps.Count; i++) Assert.True(jumps[i] - jumps[i - 1] >= 0.25f - 1e-4f);
    }

    [Fact]
    public void GhostReplaysItsPosesInOrderStopsAndRestartsFromItsOrigin()
    {
        Game game = Game.Load(g => g.controller.GetComponent<Controller>().TIMER = 1);
        game.controller.GetComponent<Controller>().TIMER = 3;
        // Five idle frames, then five frames moving forward while turning by 30 each, so the
        // recorded poses change in both place and facing.
        game.Play(5, 0, 0, 0, 0, false);
        game.Play(5, 1, 0, 30, 0, false);
        PlayUntilGhosts(game, 1);
        PeonController ghost = game.Ghosts[0].GetComponent<PeonController>();
        List<PeonController.PartitionInput> poses = ghost.DATA.PARTITION;

        for (int k = 0; k < poses.Count; k++)
        {
            // Pose 0 is checked on the frame the ghost appears, and each later pose needs one more
            // frame.
            if (k > 0) game.Play(1, 0, 0, 0, 0, false);
            Assert.Equal(Ground(poses[k].position), Ground(ghost.transform.position));
            Assert.Equal(poses[k].rotation.ToString(), ghost.transform.rotation.ToString());
            // MoveSpeed counts the ground plane only: depth moves do, falls and jumps do not.
            if (k > 0) Assert.Equal((Ground(poses[k - 1].position) - Ground(poses[k].position)).magnitude * 15, ghost.m_animator.GetFloat("MoveSpeed"), 3);
        }
        // Ten frames past the last pose, the ghost must hold that pose rather than move on.
        game.Play(10, 0, 0, 0, 0, false);
        Assert.Equal(Ground(poses[^1].position), Ground(ghost.transform.position));

        // When the next round ends and a second ghost appears, the first ghost is back at pose 0,
        // which also equals its ORIGIN.
        PlayUntilGhosts(game, 2);
        Assert.Equal(Ground(poses[0].position), Ground(ghost.transform.position));
        Assert.Equal(Ground(ghost.DATA.ORIGIN.position), Ground(poses[0].position));
    }

    [Fact]
    public void AnimatorGetsGroundedLandMoveSpeedAndJump()
    {
        Game game = Game.Load();
        Animator animator = game.Player.m_animator;
        // The player must get its own Animator, not the template's component.
        Assert.NotSame(game.controller.GetComponent<Controller>().PEON_TEMPLATE.GetComponent<Animator>(), animator);
        Assert.False(animator.GetBool("Land"));

        // Land is false before touching ground and true once the 40 idle frames have landed the
        // player.
        game.Play(40, 0, 0, 0, 0, false);
        Assert.True(animator.GetBool("Grounded"));
        Assert.True(animator.GetBool("Land"));

        // Along z, which the ground plane holds.
        game.Play(1, 1, 0, 0, 0, false);
        // A step of 0.2 in one frame times the factor 15 gives a MoveSpeed of 3.
        Assert.Equal(10 * 0.02f * 15, animator.GetFloat("MoveSpeed"), 3);
        Assert.False(animator.GetBool("Jump"));

        // Two frames with jump held must leave the ground, so Jump is set and Grounded is cleared.
        game.Play(2, 0, 0, 0, 0, true);
        Assert.True(animator.GetBool("Jump"));
        Assert.False(animator.GetBool("Grounded"));
    }

    [Fact]
    public void ContactTooSteepToStandOnLeavesThePeonUngrounded()
    {
        Game game = Landed();
        Vector3 feet = game.Player.transform.position;
        // A slope of three in one, a step over the ground at the player's feet.
        var slope = new GameObject("SLOPE");
        slope.transform.position = feet + new Vector3(0, 0.2f, 0);
        // The triangle rises 12 over 4 in z. At the player's x and z it lies 0.2 above the feet,
        // within the stub physics' 0.5 step and above the terrain, so it becomes the contact. Its
        // normal has a y of about 0.32, some 72 degrees from up, and that must not count as
        // ground.
        slope.AddComponent<MeshCollider>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-2, -6, -2), new Vector3(2, -6, -2), new Vector3(0, 6, 2) },
            triangles = new[] { 0, 1, 2 },
        };
        Scene.Load(slope);

        game.Play(2, 0, 0, 0, 0, false);

        Assert.False(game.Player.isGrounded);
    }

    [Fact]
    public void PlayerReachingTheSchoolScoresAndResetsWhileAGhostDoesNothing()
    {
        Game game = Landed();
        Controller controller = game.controller.GetComponent<Controller>();
        GameObject school = Game.Children(game.City.gameObject, o => o.name == "SCHOOL").Single();
        PeonController first = game.Player;

        // The player is placed 1 unit over the school. Within two frames the point must be scored,
        // the player must become the only ghost, and a new player must stand over 100 units from
        // the origin in x and z.
        first.transform.position = school.transform.position + new Vector3(0, 1, 0);
        game.Play(2, 0, 0, 0, 0, false);

        Assert.Equal("001", controller.SCORE_TEXT.text);
        Assert.Same(first.gameObject, Assert.Single(game.Ghosts));
        Assert.True((Ground(game.Player.transform.position)).magnitude > 100);

        // The ghost's recording ends in the school.
        game.Play(first.DATA.PARTITION.Count + 5, 0, 0, 0, 0, false);
        // Replaying to the end leaves the ghost at x and z of 0, where the school stands. A ghost
        // reaching the school adds neither score nor another ghost.
        Assert.Equal(new Vector2(0, 0).ToString(), Ground(first.transform.position).ToString());
        Assert.Equal("001", controller.SCORE_TEXT.text);
        Assert.Single(game.Ghosts);
    }
}
