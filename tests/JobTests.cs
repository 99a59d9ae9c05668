/*
 * Exercises the game's jobs end to end: each test steps the arena built for it through Run with
 * named keys and axes, then reads player, mob, HUD, area and effect state. StartMatch, RunUntil,
 * InFront and GiantLandedWithPlayerAt set up the shared starting points. The small helpers look up
 * or count live scene objects. RunUntil handles every open-ended wait, so its loop is bounded and
 * ends in an assert.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One test a job of ../shared/JOBS.md, then the rules they rest on, all through the arena that the
// start builds. The stand-in's scene is static, so the tests stay in this one class and run in turn.
public class JobTests
{
    /// <summary>
    /// xUnit builds a new JobTests instance for each test, so every test starts from its own
    /// freshly built arena.
    /// </summary>
    readonly Arena arena = Arena.Build();

    GUISystem Hud => arena.local.GetComponentInChildren<GUISystem>();
    /// <summary>
    /// The four HUD texts in order: player HP (the ready prompt before the match), target name,
    /// target current HP and target max HP. Each target field shows dashes when there is no target.
    /// </summary>
    string[] HudTexts => new[] { Hud.playerHpText.text, Hud.targetNameText.text, Hud.targetCurrentHp.text, Hud.targetMaxHp.text };
    static MobAiController Brain(MobController mob) => mob.AIController.GetComponent<MobAiController>();
    /// <summary>
    /// Counts scene objects that carry a T, so a mob or effect that is destroyed lowers the count.
    /// </summary>
    static int Live<T>() => Host.scene.Count(g => g.GetComponent<T>() != null);
    /// <summary>
    /// A component counts as gone once its object has left the scene, which is how deaths are
    /// checked.
    /// </summary>
    static bool Gone(Component c) => !Host.scene.Contains(c.gameObject);
    float[] SkyHeights => arena.sky.GetComponent<MeshFilter>().mesh.vertices.Select(v => v.y).ToArray();

    /// <summary>
    /// One step with R held readies the local player, then one plain step follows; the tests expect
    /// HasGameStarted to be true afterwards.
    /// </summary>
    void StartMatch()
    {
        arena.Run(1, "R");
        arena.Run(1);
    }

    void RunUntil(Func<bool> done)
    {
        // Capped at 1000 steps, so a state that is never reached fails the final assert instead of
        // looping forever.
        for (int i = 0; i < 1000 && !done(); i++) arena.Run(1);
        Assert.True(done());
    }

    // The mob stands 8 in front of player 1 and waits there.
    MobController InFront(MobController mob)
    {
        Brain(mob)._timeToFall = 1000f;
        mob.transform.position = new Vector3(0f, 0f, 8f);
        return mob;
    }

    [Fact]
    public void R_flips_the_ready_flag_and_the_match_waits_for_every_player()
    {
        // Once the remote player's flag is flipped, the local player's R no longer starts the
        // match, although StartMatch, which skips this flip, starts it with one R.
        arena.remote.changePlayerReady();
        arena.Run(1);
        Assert.Equal(new[] { "NOT READY!", "Press R to set!", "-----", "-----" }, HudTexts);
        arena.Run(1, "R");
        Assert.Equal("READY!", Hud.playerHpText.text);
        arena.Run(1);
        // A second R press turns the flag back off, so R toggles the flag rather than setting it.
        arena.Run(1, "R");
        Assert.Equal("NOT READY!", Hud.playerHpText.text);
        Assert.False(arena.gameState.HasGameStarted);
    }

    [Fact]
    public void The_match_starts_once_every_player_is_ready_and_turns_the_areas_on()
    {
        arena.Run(1);
        Assert.False(arena.ai._aiAreaDetection.activeInHierarchy);
        StartMatch();
        Assert.True(arena.gameState.HasGameStarted);
        Assert.Equal(new[] { "100", "-----", "-----", "-----" }, HudTexts);
        Assert.True(arena.ai._aiAreaDetection.activeInHierarchy);
        // After the match has started, pressing R again still leaves the local player ready.
        arena.Run(1, "R");
        Assert.True(arena.local.getPlayerReadyState);
    }

    [Fact]
    public void Only_the_local_player_walks_sprint_and_aim_change_the_speed()
    {
        Vector3 remoteAt = arena.remote.transform.position;
        arena.Run(50, "Vertical=1");
        // 50 steps forward are expected to give 5 units. Sideways with LeftShift gives 7.5, which
        // is 1.5 times that. Backwards while aiming gives 3.75, which is 0.75 times it, counted
        // back from z = 5.
        Assert.Equal(5f, arena.local.transform.position.z, 2);
        arena.Run(50, "Horizontal=1", "LeftShift");
        Assert.Equal(7.5f, arena.local.transform.position.x, 2);
        arena.Run(1, "Mouse1");
        arena.Run(50, "Vertical=-1", "Mouse1");
        Assert.Equal(5f - 3.75f, arena.local.transform.position.z, 2);
        // Input moves only the local player, so the remote player must not have moved.
        Assert.Equal(remoteAt, arena.remote.transform.position);
    }

    [Fact]
    public void The_jump_key_lifts_the_player_along_the_curve_until_it_lands()
    {
        var body = arena.local.GetComponent<CharacterController>();
        arena.Run(10, "Space");
        Assert.True(arena.local.transform.position.y > 1.5f);
        RunUntil(() => body.isGrounded);
        // The grounded height is 1 because the CharacterController stub's box is 2 tall, centred
        // on the position, and is stopped at the floor y = 0.
        Assert.Equal(1f, arena.local.transform.position.y, 3);
    }

    [Fact]
    public void Mouse_look_turns_the_body_clamps_the_pitch_and_locks_the_cursor()
    {
        Transform head = arena.local.GetComponentInChildren<playerLook>().transform;
        arena.Run(45, "Mouse_X=1");
        // 45 steps of Mouse_X at 1 give 90 degrees of yaw, which is 2 per step.
        Assert.Equal(90f, arena.local.transform.rotation.eulerAngles.y, 1);
        arena.Run(40, "Mouse_Y=1");
        // At 2 per step, 40 steps up would reach 80, but the pitch is clamped at 60, which reads
        // as 300. The next 10 steps down give 60 - 20 = 40, which reads as 320.
        Assert.Equal(360f - 60f, head.localRotation.eulerAngles.x, 1);
        arena.Run(10, "Mouse_Y=-1");
        Assert.Equal(360f - 40f, head.localRotation.eulerAngles.x, 1);
        Assert.Equal(0f, arena.remote.transform.rotation.eulerAngles.y);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void Aiming_moves_the_gun_to_the_marker_and_zooms_both_cameras_and_release_returns()
    {
        var gun = arena.local.GetComponentInChildren<gunController>();
        Camera[] cameras = arena.local.GetComponentsInChildren<Camera>();
        arena.Run(100, "Mouse1");
        // After 100 aiming steps the gun must sit on the aim marker with both cameras at minFOV.
        // 100 steps after release it must be back on the side marker, with the second camera at
        // 60.
        Assert.True(Vector3.Distance(gun.aimMarker.position, gun.transform.position) < 1e-3f);
        Assert.Equal(gun.minFOV, cameras[0].fieldOfView, 2);
        Assert.Equal(cameras[0].fieldOfView, cameras[1].fieldOfView, 2);
        arena.Run(100);
        Assert.True(Vector3.Distance(gun.sideMarker.position, gun.transform.position) < 1e-3f);
        Assert.Equal(60f, cameras[1].fieldOfView, 2);
    }

    [Fact]
    public void The_gun_fires_once_charged_and_the_charge_time_comes_from_D_R_and_S()
    {
        MobController giant = InFront(arena.giant);
        arena.Run(1, "Mouse0");
        // The first shot is immediate and takes 10 + 2 = 12 of the giant's 36 HP. 23 more held
        // steps fire nothing, then within 5 more steps the next shot lands, leaving 12.
        Assert.Equal(36f - (10f + 2f), giant.getMobHp);
        arena.Run(23, "Mouse0");
        Assert.Equal(24f, giant.getMobHp);
        arena.Run(5, "Mouse0");
        Assert.Equal(12f, giant.getMobHp);
    }

    [Fact]
    public void The_HUD_reads_the_mob_in_the_gun_line_else_dashes()
    {
        MobController giant = InFront(arena.giant);
        StartMatch();
        // InFront puts the giant in the gun line, so the HUD names it with 36 of 36 HP. Moving it
        // 10 to the side blanks the target fields.
        Assert.Equal(new[] { "100", "giant02", "36", "36" }, HudTexts);
        giant.transform.position = new Vector3(10f, 0f, 8f);
        arena.Run(1);
        Assert.Equal(new[] { "100", "-----", "-----", "-----" }, HudTexts);
    }

    [Fact]
    public void A_mob_at_zero_HP_dies_and_the_kill_goes_to_the_shooter_only()
    {
        MobController giant = InFront(arena.giant);
        // At 12 per shot the giant's 36 HP takes three shots, and 60 held steps allow for them.
        arena.Run(60, "Mouse0");
        Assert.True(Gone(giant));
        Assert.Equal(1, arena.local.kills);
        Assert.Equal(0, arena.remote.kills);
        InFront(arena.species);
        // playerShoot is called directly here instead of through input.
        for (int i = 0; i < 4; i++) arena.local.playerShoot();
        Assert.Equal(2, arena.local.kills);
    }

    [Fact]
    public void A_meteor_targets_the_visible_player_with_the_lowest_HP_falls_hidden_and_lands_with_an_explosion()
    {
        // Lowering the remote player's maxHP to 90 makes it the lowest-HP target. The aim is then
        // expected 1 to 2 units from (4, 0, 0), with the indicator placed on it and the mob
        // hidden.
        arena.remote.maxHP = 90f;
        MobAiController brain = Brain(arena.giant);
        arena.Run(1);
        Vector3 target = brain.GetTargetPosition;
        Assert.InRange(Vector3.Distance(target, new Vector3(4f, 0f, 0f)), 1f, 2f);
        Assert.True(Vector3.Distance(arena.giant.targetPositionIdicator.transform.position, target) < 1e-3f);
        Assert.False(arena.giant.GetComponent<MeshRenderer>().enabled);
        RunUntil(() => arena.giant.transform.position.y < 30f);
        Vector3 from = arena.giant.transform.position;
        arena.Run(1);
        // Below 30, each step moves the mob _fallVelocity times deltaTime.
        Assert.Equal(brain._fallVelocity * Time.deltaTime, Vector3.Distance(from, arena.giant.transform.position), 3);
        RunUntil(() => brain.GetMobAIState == 1);
        // State 1 marks the landing: the mob is within 1 of the target, one explosion exists, and
        // the mesh shows again a step later.
        Assert.True(Vector3.Distance(arena.giant.transform.position, target) <= 1f);
        Assert.Equal(1, Live<meteorExplosionBehavior>());
        arena.Run(1);
        Assert.True(arena.giant.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void A_meteor_with_no_player_in_sight_aims_at_the_most_used_area()
    {
        // A wall 100 wide and 40 tall at z = 20 leaves no player in sight, so the target has to
        // fall inside the sub-area of areas[1].
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0f, 20f, 20f);
        wall.AddComponent<BoxCollider>().size = new Vector3(100f, 40f, 1f);
        StartMatch();
        Vector3 target = Brain(arena.giant).GetTargetPosition;
        Bounds subArea = arena.areas[1].GetSubArea.GetComponent<BoxCollider>().bounds;
        Assert.InRange(target.x, subArea.min.x, subArea.max.x);
        Assert.InRange(target.z, subArea.min.z, subArea.max.z);
    }

    // Waits for the giant to land, then puts player 1 that far from it.
    MobAiController GiantLandedWithPlayerAt(float distance)
    {
        MobAiController brain = Brain(arena.giant);
        RunUntil(() => brain.GetMobAIState == 1);
        // One unit up matches a player's grounded height on the floor.
        arena.local.transform.position = arena.giant.transform.position + new Vector3(0f, 1f, distance);
        return brain;
    }

    [Fact]
    public void A_giant_chases_attacks_and_jumps_back_to_the_spawner()
    {
        MobAiController brain = GiantLandedWithPlayerAt(5f);
        arena.Run(20);
        // From 5 away, the giant must close within 4.5 in 20 steps. A flare then marks its attack,
        // state 2 the jump back, and state 0 its return to mobSpawner.
        Assert.True(Vector3.Distance(arena.giant.transform.position, arena.local.transform.position) < 4.5f);
        RunUntil(() => Live<flareBehavior>() == 1);
        Assert.Equal(2, brain.GetMobAIState);
        RunUntil(() => brain.GetMobAIState == 0);
        Assert.True(Vector3.Distance(arena.giant.transform.position, GameObject.Find("mobSpawner").transform.position) < 1f);
    }

    [Fact]
    public void A_mob_out_of_reach_jumps_back()
    {
        MobAiController brain = GiantLandedWithPlayerAt(20f);
        arena.Run(2);
        // From 20 away, two steps are enough for the giant to enter state 2.
        Assert.Equal(2, brain.GetMobAIState);
    }

    [Fact]
    public void A_species003_in_range_explodes_and_is_gone()
    {
        RunUntil(() => Gone(arena.species));
        Assert.Equal(1, Live<species003AttackEffect>());
        // The species003 removes itself when it explodes, leaving one attack effect that hurts the
        // local player before it expires.
        Assert.True(arena.local.getCurrentHP < 100f);
        RunUntil(() => Live<species003AttackEffect>() == 0);
    }

    [Fact]
    public void An_explosion_hurts_a_player_it_touches_once_then_vanishes()
    {
        RunUntil(() => Live<meteorExplosionBehavior>() == 1);
        arena.Run(20);
        Assert.Equal(1, Live<meteorExplosionBehavior>());
        // The explosion lasts 20 steps, yet it takes 15 HP from the local player only once and
        // leaves the remote player untouched.
        Assert.Equal(100f - 15f, arena.local.getCurrentHP);
        Assert.Equal(100f, arena.remote.getCurrentHP);
        RunUntil(() => Live<meteorExplosionBehavior>() == 0);
    }

    [Fact]
    public void Areas_count_player_time_the_most_used_wins_and_the_timers_reset()
    {
        StartMatch();
        arena.Run(50);
        // After 50 steps, area 0 is expected near 2 and area 1 at 0, which makes area 0 the most
        // used; its timer then drops back below 0.1.
        Assert.Equal(2f, arena.areas[0].GetAreaUsedTime, 1);
        Assert.Equal(0f, arena.areas[1].GetAreaUsedTime);
        Assert.Same(arena.areas[0].gameObject, arena.ai.GetMostUsedArea);
        RunUntil(() => arena.areas[0].GetAreaUsedTime < 0.1f);
    }

    [Fact]
    public void Effects_are_removed_when_their_particles_are_gone()
    {
        Object.Instantiate(arena.flarePrefab);
        // After 50 steps both the flare and its effect remain; 30 steps later both have been
        // removed.
        arena.Run(50);
        Assert.Equal(1, Live<destroyEffectOnEnd>());
        Assert.Equal(1, Live<flareBehavior>());
        arena.Run(30);
        Assert.Equal(0, Live<destroyEffectOnEnd>());
        Assert.Equal(0, Live<flareBehavior>());
    }

    [Fact]
    public void The_sky_rerolls_its_border_and_blends_toward_it()
    {
        arena.Run(150);
        float[] before = SkyHeights;
        arena.Run(10);
        // Within 10 more steps the heights change, and every height stays within minHigh and
        // maxHigh.
        Assert.NotEqual(before, SkyHeights);
        Assert.All(SkyHeights, h => Assert.InRange(h, arena.sky.minHigh, arena.sky.maxHigh));
    }

    [Fact]
    public void The_toy_box_opens_and_shuts_on_each_press_and_its_animator_follows()
    {
        // One plain step comes first; each toybox press then flips the open state and the
        // animator's isOpen bool.
        arena.Run(1);
        arena.Run(1, "toybox");
        Assert.True(arena.toyBox.getIsOpenState);
        Assert.True(arena.toyBox._toyBoxAnimator.GetBool("isOpen"));
        arena.Run(1, "toybox");
        Assert.False(arena.toyBox._toyBoxAnimator.GetBool("isOpen"));
    }

    [Fact]
    public void A_client_that_is_not_the_server_drops_the_mob_AI_and_the_area_detectors()
    {
        // A second arena built with server set to false holds no MobAiController, AreaUsage or
        // OnServerAIController after one step, yet two MobController objects remain.
        Arena.Build(server: false).Run(1);
        Assert.Equal(0, Live<MobAiController>());
        Assert.Equal(2, Live<MobController>());
        Assert.Equal(0, Live<AreaUsage>());
        Assert.Equal(0, Live<OnServerAIController>());
    }
}
