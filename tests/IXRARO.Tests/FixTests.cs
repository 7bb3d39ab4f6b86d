/*
 * Checks four installed fixes by building the game objects they act on and reading back the state
 * they change: the gameplay camera after a focus change, the ship camera's view of the local body,
 * defibrillator revives with the spectator boxes, and the cursor around PlayerManager's HUD
 * toggle. Crew fills the static StartOfRound and GameNetworkManager instances, and each test calls
 * EndRound in finally so later tests in the Plugin collection start with no round. The other
 * helpers build objects or turn state into a single string for one assertion, and Crew, EndRound
 * and ShipCamera are also used by other test classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AtmosphericOverhaul;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using HarmonyLib;
using Imperium.Core.Lifecycle;
using MoreCompany.Cosmetics;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UsualScrap.Behaviors;
using Xunit;

namespace IXRARO.Tests
{
    // The camera, defibrillator and cursor fixes that Awake installed,
    // each seen through the state that it changes.
    [Collection("Plugin")]
    public sealed class FixTests
    {
        /// <summary>
        /// Used by the last test, which calls the installer on the loaded plugin instance.
        /// </summary>
        readonly PluginFixture fixture;

        public FixTests(PluginFixture fixture) { this.fixture = fixture; }

        // A round of the named crew, alive and controlled, the first of them the local player.
        internal static PlayerControllerB[] Crew(params string[] names)
        {
            StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            // Players are created in the order the names are given, and each username is copied
            // from its object name.
            StartOfRound.Instance.allPlayerScripts = names.Select(name => new GameObject(name).AddComponent<PlayerControllerB>()).ToArray();
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                player.playerUsername = player.name;
                player.isPlayerControlled = true;
            }
            GameNetworkManager.Instance = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            // The first name becomes the local player, which is the one the fixes act on.
            GameNetworkManager.Instance.localPlayerController = StartOfRound.Instance.allPlayerScripts[0];
            return StartOfRound.Instance.allPlayerScripts;
        }

        internal static void EndRound()
        {
            // Both static instances are cleared, so a later test sees no players and no local
            // controller.
            StartOfRound.Instance = null;
            GameNetworkManager.Instance = null;
        }

        [Fact]
        public void RefocusedWindowTurnsOnlyALivingPlayersCameraBackOn()
        {
            PlayerControllerB local = Crew("Alex")[0];
            try
            {
                local.gameplayCamera = new GameObject("MainCamera").AddComponent<Camera>();
                AtmosphereAndFX atmosphere = new GameObject("Atmosphere").AddComponent<AtmosphereAndFX>();
                List<bool> enabled = new List<bool>();
                // All four combinations are tried in order (alive or dead, each unfocused then
                // focused); the expected [false, true, false, false] means the camera comes back
                // only for a living player whose window is focused.
                foreach (bool dead in new[] { false, true })
                    foreach (bool focused in new[] { false, true })
                    {
                        local.isPlayerDead = dead;
                        atmosphere.windowFocused = focused;
                        atmosphere.ThrottleWhenUnfocused(null);
                        enabled.Add(local.gameplayCamera.enabled);
                    }
                Assert.Equal(new[] { false, true, false, false }, enabled);
            }
            finally { EndRound(); }
        }

        // The local player's body, a shadow in first person on layer 23, with a MoreCompany hat
        // that starts hidden; and the ship's interior camera, with the given culling mask.
        internal static Camera ShipCamera(PlayerControllerB local, int mask, out Renderer hat)
        {
            // The body and the cosmetics are both children of the model under the player, so a fix
            // that looks under the player can find them.
            GameObject model = new GameObject("ScavengerModel");
            model.transform.parent = local.transform;
            local.thisPlayerModel = ExtensionSlotTests.Under<SkinnedMeshRenderer>(model, "Body");
            local.thisPlayerModel.gameObject.layer = 23;
            local.thisPlayerModel.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            CosmeticApplication cosmetics = ExtensionSlotTests.Under<CosmeticApplication>(model, "metarig");
            hat = ExtensionSlotTests.Under<Renderer>(cosmetics.gameObject, "Hat");
            // The hat starts inactive, so the test can see whether the fix shows it and puts it
            // back.
            hat.gameObject.SetActive(false);
            cosmetics.spawnedCosmetics.Add(hat);
            // The ship camera is placed two levels below the elevator transform, under "Cameras".
            StartOfRound.Instance.elevatorTransform = new GameObject("HangarShip").transform;
            GameObject cameras = new GameObject("Cameras");
            cameras.transform.parent = StartOfRound.Instance.elevatorTransform;
            Camera ship = ExtensionSlotTests.Under<Camera>(cameras, "ShipCamera");
            ship.cullingMask = mask;
            return ship;
        }

        [Fact]
        public void ShipCameraDrawsTheLocalBodyAndCosmeticsAndNoOtherCameraDoes()
        {
            PlayerControllerB local = Crew("Alex")[0];
            try
            {
                // Both masks leave out layer 23. RenderFrame returns the names drawn by each
                // camera in argument order, so drawn[0] is the main camera and drawn[1] the ship
                // camera.
                Camera ship = ShipCamera(local, ~(1 << 23), out Renderer hat);
                Camera main = local.gameplayCamera = new GameObject("MainCamera").AddComponent<Camera>();
                main.cullingMask = ~(1 << 23);
                List<string>[] drawn = RenderPipelineManager.RenderFrame(main, ship);
                Assert.DoesNotContain("Body", drawn[0]);
                Assert.DoesNotContain("Hat", drawn[0]);
                Assert.Contains("Body", drawn[1]);
                Assert.Contains("Hat", drawn[1]);
                // After the frame the body is back to shadows only, so the change made for the
                // ship camera does not last.
                Assert.Equal(ShadowCastingMode.ShadowsOnly, local.thisPlayerModel.shadowCastingMode);
            }
            finally { EndRound(); }
        }

        [Fact]
        public void AFrameWithoutTheShipCameraOrADeadPlayerUndoesWhatTheFixChanged()
        {
            PlayerControllerB local = Crew("Alex")[0];
            try
            {
                Camera ship = ShipCamera(local, ~(1 << 23), out Renderer hat);
                // A frame with the ship camera first applies the fix.
                RenderPipelineManager.RenderFrame(ship);
                // Without the ship camera the hat goes back, and the layer added to its mask stays.
                RenderPipelineManager.RenderFrame(new GameObject("MainCamera").AddComponent<Camera>());
                // Bit 23 was added to the mask: ~(1 << 23) | (1 << 23) is -1, all bits set, and it
                // is still -1 after the hat is hidden again and its layer set back to 0.
                Assert.Equal((false, 0, -1), (hat.gameObject.activeSelf, hat.gameObject.layer, ship.cullingMask));
                RenderPipelineManager.RenderFrame(ship);
                local.isPlayerDead = true;
                // With the player dead, the body is not drawn and the mask goes back to ~(1 <<
                // 23), so undoing the fix also removes the added bit.
                Assert.DoesNotContain("Body", RenderPipelineManager.RenderFrame(ship)[0]);
                Assert.Equal((false, 0, ~(1 << 23)), (hat.gameObject.activeSelf, hat.gameObject.layer, ship.cullingMask));

                // A layer that the camera drew before the fix is still drawn after it.
                local = Crew("Bea")[0];
                // Starting from -1, bit 23 was already set before the fix, so undoing it must not
                // clear it.
                ship = ShipCamera(local, -1, out hat);
                RenderPipelineManager.RenderFrame(ship);
                local.isPlayerDead = true;
                RenderPipelineManager.RenderFrame(ship);
                Assert.Equal(-1, ship.cullingMask);
            }
            finally { EndRound(); }
        }

        // What the plug-in logs while the action runs.
        static string Logged(Action action)
        {
            // Console output is captured, and the original writer is restored in finally even if
            // the action throws.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        static DefibrillatorScript Defibrillator(Battery battery)
        {
            DefibrillatorScript defibrillator = new GameObject("Defibrillator").AddComponent<DefibrillatorScript>();
            // Ownership is set because the trace is only written for the owner's input.
            defibrillator.IsOwner = true;
            defibrillator.insertedBattery = battery;
            return defibrillator;
        }

        // The crew's spectator boxes, top to bottom as the HUD made them, with their heights.
        static string Boxes(PlayerControllerB[] crew)
        {
            // FindObjectsOfType(true) also finds inactive boxes. Substring(14) removes the 14
            // characters of "Spectate box: ", leaving the username and the box height.
            return string.Join(", ", UnityEngine.Object.FindObjectsOfType<Animator>(true)
                .Where(box => crew.Any(player => box.name == "Spectate box: " + player.playerUsername))
                .Select(box => box.name.Substring(14) + " " + ((RectTransform)box.transform).anchoredPosition.y));
        }

        // The players die, and the HUD gives each a spectator box.
        static void Die(HUDManager hud, params PlayerControllerB[] players)
        {
            foreach (PlayerControllerB player in players) player.isPlayerDead = true;
            hud.UpdateBoxesSpectateUI();
        }

        [Fact]
        public void DefibrillatorRevivesAndTheRevivedPlayersSpectatorBoxLeavesTheStack()
        {
            PlayerControllerB[] crew = Crew("Alex", "Bea", "Cai", "Dee");
            try
            {
                HUDManager hud = HudTests.Hud();
                // The last three players die and each gets a box; the body with playerObjectId 2
                // is the one the defibrillator can revive.
                Die(hud, crew.Skip(1).ToArray());
                new GameObject("Body of Cai").AddComponent<DeadBodyInfo>().playerObjectId = 2;
                DefibrillatorScript defibrillator = Defibrillator(new Battery { charge = 1f });
                // Activate is called with true and then false to press and release the item, and
                // the log is captured for the trace checks.
                string log = Logged(() => { defibrillator.ItemActivate(true, true); defibrillator.ItemActivate(true, false); });
                Assert.False(crew[2].isPlayerDead);
                // Boxes are spaced 70 apart. The revived player's box is removed and the box below
                // it moves up from -210 to -140; when that player dies again, a new box goes to
                // the end at -210.
                Assert.Equal("Bea -70, Dee -140", Boxes(crew));
                Die(hud, crew[2]);
                Assert.Equal("Bea -70, Dee -140, Cai -210", Boxes(crew));
                Assert.Contains("candidate slot=2, dead=True", log);
                Assert.Contains("sending revive request", log);
                Assert.Contains("revive result dead=False, controlled=True", log);
            }
            finally { EndRound(); }
        }

        [Fact]
        public void BoxesStayForALivingPlayerAndAHiddenBoxLeavesTheStackAsItIs()
        {
            PlayerControllerB[] crew = Crew("Eve", "Fay", "Gus", "Hal");
            try
            {
                HUDManager hud = HudTests.Hud();
                Die(hud, crew.Skip(1).ToArray());
                DefibrillatorScript defibrillator = Defibrillator(null);
                // Reviving slot 0, a player who is already alive, leaves all three boxes where
                // they were.
                defibrillator.RevivePlayer(0, new Vector3());
                Assert.Equal("Fay -70, Gus -140, Hal -210", Boxes(crew));
                // Gus's box is hidden before he is revived. Hal then stays at -210 instead of
                // moving up, and Gus's new box goes below it at -280.
                UnityEngine.Object.FindObjectsOfType<Animator>(true).Single(box => box.name == "Spectate box: Gus").gameObject.SetActive(false);
                defibrillator.RevivePlayer(2, new Vector3());
                Die(hud, crew[2]);
                Assert.Equal("Fay -70, Hal -210, Gus -280", Boxes(crew));
            }
            finally { EndRound(); }
        }

        [Fact]
        public void OnlyTheOwnersInputIsTracedAndAMissingBatteryReadsNone()
        {
            DefibrillatorScript defibrillator = Defibrillator(null);
            // A missing battery is logged as "none", and input from a player who is not the owner
            // writes no trace.
            Assert.Contains("[UsualScrap Defib] press battery=none, uses=3, readying=True", Logged(() => defibrillator.ItemActivate(true, true)));
            defibrillator.IsOwner = false;
            Assert.DoesNotContain("release", Logged(() => defibrillator.ItemActivate(true, false)));
        }

        static string Cursor(PlayerControllerB player)
        {
            // Cursor objects are made on the first call, so tests call this once before the HUD is
            // toggled.
            if (player.cursorTip == null)
            {
                player.cursorTip = new GameObject("CursorTip").AddComponent<TextMeshProUGUI>();
                player.cursorIcon = new GameObject("CursorIcon").AddComponent<Image>();
            }
            return "tip " + (player.cursorTip.gameObject.activeSelf ? "shown" : "hidden") + ", icon " + (player.cursorIcon.gameObject.activeSelf ? "shown" : "hidden");
        }

        [Fact]
        public void ImperiumShowingTheHudBringsBackTheCursorThatItHid()
        {
            PlayerControllerB local = Crew("Alex")[0];
            try
            {
                HudTests.Hud();
                Cursor(local);
                PlayerManager imperium = new PlayerManager();
                // Toggling the HUD on hides both the tip and the icon, and toggling it off shows
                // both again.
                imperium.ToggleHUD(true);
                Assert.Equal("tip hidden, icon hidden", Cursor(local));
                imperium.ToggleHUD(false);
                Assert.Equal("tip shown, icon shown", Cursor(local));
            }
            finally { EndRound(); }
        }

        [Fact]
        public void TheCursorComesBackOnceAndOnlyToThePlayerWhoseHudImperiumHid()
        {
            PlayerControllerB[] crew = Crew("Alex", "Bea");
            try
            {
                HUDManager hud = HudTests.Hud();
                PlayerManager imperium = new PlayerManager();
                Cursor(crew[0]);
                // The tip is hidden before PlayerManager acts, and HideHUD(false) leaves it
                // hidden, so only what PlayerManager hid is restored.
                crew[0].cursorTip.gameObject.SetActive(false);
                hud.HideHUD(false);
                Assert.Equal("tip hidden, icon shown", Cursor(crew[0]));
                imperium.ToggleHUD(true);
                // The first HideHUD(false) after the toggle restores the cursor. When the tip is
                // hidden again, the next call leaves it hidden, so the cursor is restored only
                // once.
                hud.HideHUD(false);
                crew[0].cursorTip.gameObject.SetActive(false);
                hud.HideHUD(false);
                Assert.Equal("tip hidden, icon shown", Cursor(crew[0]));
                imperium.ToggleHUD(true);
                // Once another player is local, HideHUD(false) does not restore the cursor hidden
                // for the first player.
                GameNetworkManager.Instance.localPlayerController = crew[1];
                hud.HideHUD(false);
                Assert.Equal("tip hidden, icon hidden", Cursor(crew[0]));
            }
            finally { EndRound(); }
        }

        [Fact]
        public void AtmosphereIsLeftToTheSeparateCameraFixWhenItIsLoaded()
        {
            // Patched a second time, the camera call is no longer there and the installer logs that.
            MethodInfo install = AccessTools.Method(typeof(ScrapDisplayPlugin), "PatchAtmosphericOverhaulCamera");
            // The entry marks the separate camera fix as loaded, and it is removed in finally so
            // later tests do not see it.
            Chainloader.PluginInfos["dravatia.atmosphericcamerafix"] = new PluginInfo();
            try
            {
                // The installer method is private, so it is called through reflection with a new
                // Harmony instance; the test expects it to log nothing.
                Assert.Equal("", Logged(() => install.Invoke(fixture.Plugin, new object[] { new Harmony("test.atmosphere") })));
            }
            finally { Chainloader.PluginInfos.Remove("dravatia.atmosphericcamerafix"); }
        }
    }
}
