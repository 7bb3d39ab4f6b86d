/*
 * Makes the local player's body and equipped cosmetic objects render on the ship's interior
 * camera, then undoes every change. Once per frame, before any camera renders, BeforeFrame adds
 * the body's layer to that camera's culling mask and moves cosmetic renderers onto the body layer,
 * activating their roots. Per camera, BeforeCamera turns the body renderer on only for the ship
 * camera, and AfterCamera puts it back. Three static helpers remember the original mask bits,
 * renderer flags, layers and active states, so Restore undoes only what was changed. Enable must
 * run first to subscribe the hooks; any exception restores everything and sets a flag that keeps
 * the hooks idle until Disable and Enable run again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Rendering;

namespace DravaTia.GeneralImprovementsCameraFix
{
    /// <summary>
    /// Tracks the culling-mask bits it switched on for a single camera, so they can be removed
    /// later without clearing bits the camera already had.
    /// </summary>
    internal sealed class InternalCameraLayers
    {
        /// <summary>
        /// Camera whose mask may hold added bits; switching to another camera restores this one
        /// first.
        /// </summary>
        private Camera camera;
        /// <summary>
        /// Only bits that were off before this class set them; Restore clears exactly these.
        /// </summary>
        private int addedBits;

        /// <summary>
        /// Returns true only when the mask actually changed. Example: mask 0b0001 and layer 3 give
        /// bit 0b1000, addedBits becomes 0b1000, the mask becomes 0b1001, and the call returns
        /// true. A repeat call leaves both values unchanged and returns false.
        /// </summary>
        internal bool Ensure(Camera target, int layer)
        {
            if (target != camera)
            {
                Restore();
                camera = target;
            }

            if (camera == null || layer < 0 || layer > 31)
            {
                return false;
            }

            int old = camera.cullingMask;
            int bit = 1 << layer;
            // Clears bits added for an earlier layer other than the current one, so a layer change
            // leaves no stale bit behind.
            camera.cullingMask &= ~(addedBits & ~bit);
            // Keeps the record for the current bit only if this class added it, and records the
            // bit if it is off now. A bit the camera already had is never recorded, so Restore
            // leaves it set.
            addedBits &= bit;
            addedBits |= bit & ~camera.cullingMask;
            camera.cullingMask |= bit;

            return camera.cullingMask != old;
        }

        /// <summary>
        /// Nulls the camera and zeroes the bits, so a second call changes nothing.
        /// </summary>
        internal void Restore()
        {
            if (camera != null)
            {
                camera.cullingMask &= ~addedBits;
            }

            camera = null;
            addedBits = 0;
        }
    }

    /// <summary>
    /// Forces one renderer visible for one camera's render and keeps its enabled, forced-off and
    /// shadow settings, so they can be put back.
    /// </summary>
    internal sealed class LocalBodyRenderScope
    {
        private Camera camera;
        private Renderer body;
        private bool wasEnabled;
        private bool wasForcedOff;
        private ShadowCastingMode shadows;

        /// <summary>
        /// Returns false when no scope is active, because the camera field is null then.
        /// </summary>
        internal bool Owns(Camera value)
        {
            return camera != null && camera == value;
        }

        /// <summary>
        /// Restores first, so the previous renderer gets its own values back before new originals
        /// are captured. Capturing after this class's own changes would store the forced values as
        /// the originals.
        /// </summary>
        internal void Begin(Camera targetCamera, Renderer targetBody)
        {
            Restore();
            if (targetCamera == null || targetBody == null)
            {
                return;
            }

            camera = targetCamera;
            body = targetBody;
            wasEnabled = body.enabled;
            wasForcedOff = body.forceRenderingOff;
            shadows = body.shadowCastingMode;
            body.enabled = true;
            body.forceRenderingOff = false;
            // A shadows-only renderer draws no visible mesh; switching it to On draws the mesh and
            // still casts shadows. Other modes are left as they are.
            if (shadows == ShadowCastingMode.ShadowsOnly)
            {
                body.shadowCastingMode = ShadowCastingMode.On;
            }
        }

        /// <summary>
        /// Clears the fields, so a later call cannot write stale values again.
        /// </summary>
        internal void Restore()
        {
            if (body != null)
            {
                body.enabled = wasEnabled;
                body.forceRenderingOff = wasForcedOff;
                body.shadowCastingMode = shadows;
            }

            body = null;
            camera = null;
        }
    }

    /// <summary>
    /// Reads the equipped cosmetic objects by reflection from a type found by name at runtime. When
    /// the type or the field is missing, every read returns an empty list.
    /// </summary>
    internal static class EquippedCosmetics
    {
        private static Type applicationType;
        private static FieldInfo equipped;

        internal static void Configure(Type type)
        {
            applicationType = type;
            // GetField with default flags finds only public fields.
            equipped = type == null ? null : type.GetField("spawnedCosmetics");
        }

        /// <summary>
        /// Walks from the player transform to a fixed child path, takes the configured component
        /// and reads the field as an enumerable. It collects the gameObject of each element that is
        /// a Component. Each exit returns a new list, never null.
        /// </summary>
        internal static List<GameObject> Read(PlayerControllerB player)
        {
            List<GameObject> result = new List<GameObject>();
            if (player == null || applicationType == null || equipped == null)
            {
                return result;
            }

            Transform metarig = player.transform.Find("ScavengerModel/metarig");
            if (metarig == null)
            {
                return result;
            }

            Component application = metarig.GetComponent(applicationType);
            if (application == null)
            {
                return result;
            }

            IEnumerable cosmetics = equipped.GetValue(application) as IEnumerable;
            if (cosmetics == null)
            {
                return result;
            }

            foreach (object value in cosmetics)
            {
                Component component = value as Component;
                if (component != null)
                {
                    result.Add(component.gameObject);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Keyed by cosmetic root; each entry holds the root's active state and renderer layers,
    /// captured when the root is first seen.
    /// </summary>
    internal sealed class CosmeticVisibility
    {
        private readonly Dictionary<GameObject, Entry> entries =
            new Dictionary<GameObject, Entry>();

        internal int Count { get { return entries.Count; } }

        /// <summary>
        /// Called every frame. Originals are captured only when an entry is created, so repeated
        /// calls never overwrite them, while Show applies the layer and activation again each time.
        /// </summary>
        internal void Ensure(IEnumerable<GameObject> equipped, int bodyLayer)
        {
            // The set drops nulls and duplicates from the equipped list.
            HashSet<GameObject> wanted = new HashSet<GameObject>();
            if (equipped != null)
            {
                foreach (GameObject value in equipped)
                {
                    if (value != null)
                    {
                        wanted.Add(value);
                    }
                }
            }

            List<GameObject> missing = new List<GameObject>();
            foreach (KeyValuePair<GameObject, Entry> pair in entries)
            {
                // A destroyed root compares equal to null here, so its entry is restored through
                // its own null checks and removed.
                if (pair.Key == null || !wanted.Contains(pair.Key))
                {
                    pair.Value.Restore();
                    missing.Add(pair.Key);
                }
            }

            // Removal happens after the loop because changing the dictionary while enumerating it
            // throws.
            foreach (GameObject key in missing)
            {
                entries.Remove(key);
            }

            foreach (GameObject root in wanted)
            {
                Entry entry;
                if (!entries.TryGetValue(root, out entry))
                {
                    // The entry is built before Show, so it records the layers and active state
                    // from before this class changed them.
                    entry = new Entry(root);
                    entries.Add(root, entry);
                }

                entry.Show(bodyLayer);
            }
        }

        internal void Restore()
        {
            foreach (Entry entry in entries.Values)
            {
                entry.Restore();
            }

            entries.Clear();
        }

        private sealed class Entry
        {
            internal GameObject Root;
            internal bool Active;
            internal readonly Dictionary<GameObject, int> Layers =
                new Dictionary<GameObject, int>();

            /// <summary>
            /// includeInactive is true, so renderers under inactive children are recorded too.
            /// Keying by GameObject records an object with several renderers only once.
            /// </summary>
            internal Entry(GameObject root)
            {
                Root = root;
                Active = root.activeSelf;
                Renderer[] renderers =
                    root.GetComponentsInChildren<Renderer>(true);
                foreach (Renderer renderer in renderers)
                {
                    if (renderer != null && !Layers.ContainsKey(renderer.gameObject))
                    {
                        Layers.Add(renderer.gameObject, renderer.gameObject.layer);
                    }
                }
            }

            internal void Show(int bodyLayer)
            {
                foreach (GameObject renderer in Layers.Keys)
                {
                    if (renderer != null)
                    {
                        renderer.layer = bodyLayer;
                    }
                }

                // Show only activates the root; deactivation happens only in Restore.
                if (Root != null && !Root.activeSelf)
                {
                    Root.SetActive(true);
                }
            }

            /// <summary>
            /// Puts back the root's active state, then each recorded object's original layer.
            /// </summary>
            internal void Restore()
            {
                if (Root != null && Root.activeSelf != Active)
                {
                    Root.SetActive(Active);
                }

                foreach (KeyValuePair<GameObject, int> layer in Layers)
                {
                    if (layer.Key != null)
                    {
                        layer.Key.layer = layer.Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds the hook state. The failed flag makes later callbacks only restore, and it is reset
    /// only by Enable after Disable.
    /// </summary>
    internal static class InternalCameraFix
    {
        private static readonly LocalBodyRenderScope Scope =
            new LocalBodyRenderScope();
        private static readonly InternalCameraLayers Layers =
            new InternalCameraLayers();
        private static readonly CosmeticVisibility Cosmetics =
            new CosmeticVisibility();
        private static ManualLogSource log;
        private static bool enabled;
        private static bool failed;
        /// <summary>
        /// These report fields only limit logging to moments when a value changes.
        /// </summary>
        private static int reportedCamera;
        private static int reportedBody;
        /// <summary>
        /// Starts at -1, so the first count, including zero, is logged.
        /// </summary>
        private static int reportedCosmetics = -1;

        /// <summary>
        /// Returns at once while already enabled. throwOnError is false, so a missing assembly
        /// gives a null type and cosmetic reads return empty lists.
        /// </summary>
        internal static void Enable(ManualLogSource logger)
        {
            if (enabled)
            {
                return;
            }

            log = logger;
            failed = false;
            reportedCamera = reportedBody = 0;
            reportedCosmetics = -1;
            Type application = Type.GetType(
                "MoreCompany.Cosmetics.CosmeticApplication, MoreCompany", false);
            EquippedCosmetics.Configure(application);
            RenderPipelineManager.beginCameraRendering += BeforeCamera;
            RenderPipelineManager.beginFrameRendering += BeforeFrame;
            RenderPipelineManager.endCameraRendering += AfterCamera;
            enabled = true;
            log.LogInfo("Internal ship camera local-body fix enabled; equipped MoreCompany cosmetic support.");
        }

        /// <summary>
        /// Compares against the Camera component on a fixed child path under the elevator
        /// transform, looked up on every call.
        /// </summary>
        private static bool IsInternalShipCamera(Camera camera)
        {
            if (camera == null)
            {
                return false;
            }

            StartOfRound round = StartOfRound.Instance;
            if (round == null || round.elevatorTransform == null)
            {
                return false;
            }

            Transform shipCamera =
                round.elevatorTransform.Find("Cameras/ShipCamera");
            return shipCamera != null &&
                shipCamera.GetComponent<Camera>() == camera;
        }

        private static void BeforeCamera(
            ScriptableRenderContext context, Camera camera)
        {
            try
            {
                // Runs for every camera, so the body from an earlier camera is restored before
                // this one is checked; only the ship camera renders with the body enabled.
                Scope.Restore();
                if (failed || !IsInternalShipCamera(camera))
                {
                    return;
                }

                GameNetworkManager manager = GameNetworkManager.Instance;
                PlayerControllerB player =
                    manager == null ? null : manager.localPlayerController;
                // A dead or uncontrolled player leaves the body as the game set it.
                if (player == null || player.isPlayerDead || !player.isPlayerControlled)
                {
                    return;
                }

                Renderer body = player.thisPlayerModel;
                if (body == null)
                {
                    return;
                }

                // Logs only when the camera or body instance changes, not on every render.
                if (reportedCamera != camera.GetInstanceID() ||
                    reportedBody != body.GetInstanceID())
                {
                    reportedCamera = camera.GetInstanceID();
                    reportedBody = body.GetInstanceID();
                    log.LogInfo(
                        "Internal camera local-body scope; original mask=" +
                        camera.cullingMask +
                        ", body layer=" + body.gameObject.layer +
                        ", enabled=" + body.enabled +
                        ", forced off=" + body.forceRenderingOff +
                        ", shadows=" + body.shadowCastingMode);
                }

                Scope.Begin(camera, body);
            }
            catch (Exception error)
            {
                // Restores the body and cosmetics and disables further work; the culling mask is
                // left as it is here.
                Scope.Restore();
                Cosmetics.Restore();
                failed = true;
                log.LogError("Internal camera fix disabled after render error: " + error);
            }
        }

        /// <summary>
        /// Applies the mask and cosmetic layers once per frame and leaves them in place for the
        /// whole frame. The cosmetics are then drawn wherever the body's layer is drawn.
        /// </summary>
        private static void BeforeFrame(
            ScriptableRenderContext context, Camera[] cameras)
        {
            try
            {
                // Should already be cleared by camera end, but recovers any odd
                // path where a Unity camera callback could not complete.
                Scope.Restore();
                GameNetworkManager manager = GameNetworkManager.Instance;
                PlayerControllerB player =
                    manager == null ? null : manager.localPlayerController;
                // If any condition fails, both the mask bits and the cosmetics are undone
                // completely.
                if (failed || player == null || player.isPlayerDead ||
                    !player.isPlayerControlled || player.thisPlayerModel == null ||
                    cameras == null)
                {
                    Layers.Restore();
                    Cosmetics.Restore();
                    return;
                }

                foreach (Camera camera in cameras)
                {
                    // Only the first matching camera is handled; the return skips the cosmetic
                    // restore below.
                    if (IsInternalShipCamera(camera))
                    {
                        bool changed = Layers.Ensure(
                            camera, player.thisPlayerModel.gameObject.layer);
                        Cosmetics.Ensure(
                            EquippedCosmetics.Read(player),
                            player.thisPlayerModel.gameObject.layer);
                        if (reportedCosmetics != Cosmetics.Count)
                        {
                            reportedCosmetics = Cosmetics.Count;
                            log.LogInfo(
                                "Internal camera equipped cosmetic roots: " +
                                reportedCosmetics);
                        }
                        if (changed)
                        {
                            log.LogInfo("Prepared internal camera culling mask before frame: " + camera.cullingMask);
                        }
                        return;
                    }
                }
                // When no ship camera renders this frame, the cosmetics are restored while the
                // added mask bits stay.
                Cosmetics.Restore();
            }
            catch (Exception error)
            {
                Scope.Restore();
                Layers.Restore();
                Cosmetics.Restore();
                failed = true;
                log.LogError("Internal camera fix disabled after frame error: " + error);
            }
        }

        private static void AfterCamera(
            ScriptableRenderContext context, Camera camera)
        {
            // Restores only when this camera is the one the scope began on, so another camera
            // finishing does not undo the ship camera's body.
            if (Scope.Owns(camera))
            {
                Scope.Restore();
            }
        }

        internal static void Disable()
        {
            if (!enabled)
            {
                return;
            }

            // Unsubscribes before restoring, so no callback can apply changes again after the
            // undo.
            enabled = false;
            RenderPipelineManager.beginCameraRendering -= BeforeCamera;
            RenderPipelineManager.beginFrameRendering -= BeforeFrame;
            RenderPipelineManager.endCameraRendering -= AfterCamera;
            Scope.Restore();
            Layers.Restore();
            Cosmetics.Restore();
        }
    }
}
