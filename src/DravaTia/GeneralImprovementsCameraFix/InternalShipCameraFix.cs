/*
 * Keeps the local player's body and equipped cosmetics visible in the ship's internal camera, and
 * puts every changed setting back afterwards. InternalCameraFix hooks the render pipeline's
 * begin-frame, begin-camera and end-camera events. Before each frame it adds the body's layer to
 * the ship camera's culling mask, and moves cosmetic renderers onto that layer and activates them.
 * Before each camera it force-enables the body renderer, only for the ship camera; after that
 * camera it reverts. Each helper records the original state before changing it, and its Restore
 * puts that state back.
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
    internal sealed class CosmeticVisibility
    {
        /// <summary>
        /// Captures a cosmetic root's own active flag and the layer of each GameObject that carries
        /// a renderer beneath it. This happens once, when the entry is created, before Show changes
        /// anything.
        /// </summary>
        private sealed class Entry
        {
            internal GameObject Root;
            internal bool Active;
            internal readonly Dictionary<GameObject, int> Layers = new Dictionary<GameObject, int>();

            internal Entry(GameObject root)
            {
                Root = root;
                Active = root.activeSelf;
                // Passing true includes inactive children. A GameObject with several renderers is
                // recorded only once.
                foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
                {
                    if (renderer != null && !Layers.ContainsKey(renderer.gameObject))
                        Layers.Add(renderer.gameObject, renderer.gameObject.layer);
                }
            }

            internal void Show(int bodyLayer)
            {
                foreach (GameObject renderer in Layers.Keys) if (renderer != null) renderer.layer = bodyLayer;
                if (Root != null && !Root.activeSelf) Root.SetActive(true);
            }

            internal void Restore()
            {
                // The root's activity is reset before the layers, each only if its object has not
                // been destroyed.
                if (Root != null && Root.activeSelf != Active) Root.SetActive(Active);
                foreach (KeyValuePair<GameObject, int> entry in Layers)
                    if (entry.Key != null) entry.Key.layer = entry.Value;
            }
        }

        internal int Count { get { return entries.Count; } }

        /// <summary>
        /// Roots that were destroyed or are no longer in the equipped set are restored and dropped.
        /// New roots get an entry that snapshots their state; then every wanted root is shown
        /// again, so layers changed elsewhere are reapplied each call.
        /// </summary>
        internal void Ensure(IEnumerable<GameObject> equipped, int bodyLayer)
        {
            HashSet<GameObject> wanted = new HashSet<GameObject>();
            if (equipped != null)
                foreach (GameObject root in equipped) if (root != null) wanted.Add(root);

            List<GameObject> stale = new List<GameObject>();
            foreach (KeyValuePair<GameObject, Entry> entry in entries)
                if (entry.Key == null || !wanted.Contains(entry.Key))
                {
                    entry.Value.Restore();
                    stale.Add(entry.Key);
                }
            // Removal happens after the loop because the dictionary cannot change while it is
            // being enumerated.
            foreach (GameObject key in stale) entries.Remove(key);

            foreach (GameObject root in wanted)
            {
                Entry value;
                if (!entries.TryGetValue(root, out value)) entries.Add(root, value = new Entry(root));
                value.Show(bodyLayer);
            }
        }

        internal void Restore()
        {
            foreach (Entry entry in entries.Values) entry.Restore();
            entries.Clear();
        }

        private readonly Dictionary<GameObject, Entry> entries = new Dictionary<GameObject, Entry>();
    }

    /// <summary>
    /// Reads the spawned cosmetic objects through reflection on a type found by name. When that
    /// type or its public field is missing, reading yields nothing.
    /// </summary>
    internal static class EquippedCosmetics
    {
        private static Type applicationType;
        private static FieldInfo equipped;

        internal static void Configure(Type type)
        {
            applicationType = type;
            equipped = type == null ? null : type.GetField("spawnedCosmetics");
        }

        /// <summary>
        /// Always returns a list, which is empty when the player, type, field, rig child, component
        /// or field value is absent. Items that are not Components are skipped; each Component
        /// found contributes its GameObject.
        /// </summary>
        internal static List<GameObject> Read(PlayerControllerB player)
        {
            List<GameObject> result = new List<GameObject>();
            if (player == null || applicationType == null || equipped == null) return result;

            Transform metarig = player.transform.Find("ScavengerModel/metarig");
            if (metarig == null) return result;

            Component application = metarig.GetComponent(applicationType);
            if (application == null) return result;

            IEnumerable roots = equipped.GetValue(application) as IEnumerable;
            if (roots == null) return result;

            foreach (object value in roots)
            {
                Component component = value as Component;
                if (component != null) result.Add(component.gameObject);
            }
            return result;
        }
    }

    internal static class InternalCameraFix
    {
        private static ManualLogSource log;
        private static bool enabled, failed;
        private static readonly LocalBodyRenderScope Scope = new LocalBodyRenderScope();
        private static readonly InternalCameraLayers Layers = new InternalCameraLayers();
        private static readonly CosmeticVisibility Cosmetics = new CosmeticVisibility();
        /// <summary>
        /// Only reportedCosmetics is initialised here; the other two start at 0, and Enable resets
        /// all three. They exist so a log line is written only when the reported value changes.
        /// </summary>
        private static int reportedCamera, reportedBody, reportedCosmetics = -1;

        internal static void Enable(ManualLogSource logger)
        {
            if (enabled) return;
            log = logger;
            failed = false;
            reportedCamera = reportedBody = 0;
            reportedCosmetics = -1;
            // GetType is called with throwOnError false, so it yields null when that assembly is
            // not loaded, which disables cosmetic reading.
            EquippedCosmetics.Configure(Type.GetType(
                "MoreCompany.Cosmetics.CosmeticApplication, MoreCompany", false));
            RenderPipelineManager.beginFrameRendering += BeforeFrame;
            RenderPipelineManager.beginCameraRendering += BeforeCamera;
            RenderPipelineManager.endCameraRendering += AfterCamera;
            enabled = true;
            log.LogInfo("Internal ship camera local-body fix enabled; equipped MoreCompany cosmetic support.");
        }

        /// <summary>
        /// A camera counts only if it is the Camera on the elevator transform's Cameras/ShipCamera
        /// child.
        /// </summary>
        private static bool IsInternalShipCamera(Camera camera)
        {
            if (camera == null) return false;
            StartOfRound start = StartOfRound.Instance;
            if (start == null || start.elevatorTransform == null) return false;
            Transform shipCamera = start.elevatorTransform.Find("Cameras/ShipCamera");
            return shipCamera != null && shipCamera.GetComponent<Camera>() == camera;
        }

        private static void BeforeCamera(ScriptableRenderContext context, Camera camera)
        {
            try
            {
                // Undoes any body change still held from an earlier camera, in case its end-camera
                // event did not arrive, before this camera is considered.
                Scope.Restore();
                if (failed || !IsInternalShipCamera(camera)) return;

                GameNetworkManager manager = GameNetworkManager.Instance;
                PlayerControllerB player = manager == null ? null : manager.localPlayerController;
                // Dead players or players not under local control get no body change.
                if (player == null || player.isPlayerDead || !player.isPlayerControlled) return;

                Renderer model = player.thisPlayerModel;
                if (model == null) return;
                if (reportedCamera != camera.GetInstanceID() ||
                    reportedBody != model.GetInstanceID())
                {
                    reportedCamera = camera.GetInstanceID();
                    reportedBody = model.GetInstanceID();
                    log.LogInfo("Internal camera local-body scope; original mask=" + camera.cullingMask +
                        ", body layer=" + model.gameObject.layer + ", enabled=" + model.enabled +
                        ", forced off=" + model.forceRenderingOff + ", shadows=" + model.shadowCastingMode);
                }
                Scope.Begin(camera, model);
            }
            catch (Exception ex)
            {
                Scope.Restore();
                Cosmetics.Restore();
                failed = true;
                log.LogError("Internal camera fix disabled after render error: " + ex);
            }
        }

        /// <summary>
        /// Applies the mask and cosmetic changes to the first ship camera in the frame's list.
        /// Without a usable local player, or with a null list, the mask and cosmetics are reverted
        /// instead.
        /// </summary>
        private static void BeforeFrame(ScriptableRenderContext context, Camera[] cameras)
        {
            try
            {
                Scope.Restore();
                GameNetworkManager manager = GameNetworkManager.Instance;
                PlayerControllerB player = manager == null ? null : manager.localPlayerController;
                if (failed || player == null || player.isPlayerDead || !player.isPlayerControlled ||
                    player.thisPlayerModel == null || cameras == null)
                {
                    Layers.Restore();
                    Cosmetics.Restore();
                    return;
                }

                foreach (Camera camera in cameras)
                    if (IsInternalShipCamera(camera))
                    {
                        bool changed = Layers.Ensure(camera, player.thisPlayerModel.gameObject.layer);
                        Cosmetics.Ensure(EquippedCosmetics.Read(player), player.thisPlayerModel.gameObject.layer);
                        if (reportedCosmetics != Cosmetics.Count)
                        {
                            reportedCosmetics = Cosmetics.Count;
                            log.LogInfo("Internal camera equipped cosmetic roots: " + reportedCosmetics);
                        }
                        if (changed) log.LogInfo("Prepared internal camera culling mask before frame: " + camera.cullingMask);
                        return;
                    }
                // No ship camera was rendered this frame: the cosmetics are reverted, but the mask
                // change stays until a later Ensure or Restore.
                Cosmetics.Restore();
            }
            catch (Exception ex)
            {
                Scope.Restore();
                Layers.Restore();
                Cosmetics.Restore();
                failed = true;
                log.LogError("Internal camera fix disabled after frame error: " + ex);
            }
        }

        private static void AfterCamera(ScriptableRenderContext context, Camera camera)
        {
            // Reverts only when the camera that just finished is the one the scope changed.
            if (Scope.Owns(camera)) Scope.Restore();
        }

        /// <summary>
        /// Unhooks the events before reverting, so no handler can reapply a change afterwards.
        /// </summary>
        internal static void Disable()
        {
            if (!enabled) return;
            enabled = false;
            RenderPipelineManager.beginFrameRendering -= BeforeFrame;
            RenderPipelineManager.beginCameraRendering -= BeforeCamera;
            RenderPipelineManager.endCameraRendering -= AfterCamera;
            Scope.Restore();
            Layers.Restore();
            Cosmetics.Restore();
        }
    }

    /// <summary>
    /// Tracks which culling-mask bits this code added to one camera, so that Restore removes only
    /// those bits and never bits the camera had itself.
    /// </summary>
    internal sealed class InternalCameraLayers
    {
        private Camera camera;
        private int addedBits;

        internal bool Ensure(Camera target, int layer)
        {
            // Switching cameras first removes the bits added to the previous camera.
            if (target != camera) { Restore(); camera = target; }
            if (camera == null || layer < 0 || layer > 31) return false;
            // Example, layer 9 on a mask without bit 9: bit is 512. Nothing added is cleared,
            // addedBits becomes 512 and the mask gains 512, so the result is true. If the layer
            // then moves to 10, bit 512 is cleared, addedBits becomes 1024 only if the mask lacked
            // it, and 1024 is set.
            int before = camera.cullingMask, bit = 1 << layer;
            camera.cullingMask &= ~(addedBits & ~bit);
            addedBits &= bit;
            addedBits |= bit & ~camera.cullingMask;
            camera.cullingMask |= bit;
            return camera.cullingMask != before;
        }

        internal void Restore()
        {
            if (camera != null) camera.cullingMask &= ~addedBits;
            camera = null;
            addedBits = 0;
        }
    }

    /// <summary>
    /// Holds at most one renderer's enabled, forceRenderingOff and shadow settings for one camera's
    /// render, so they can be put back.
    /// </summary>
    internal sealed class LocalBodyRenderScope
    {
        private Camera camera;
        private Renderer body;
        private bool wasEnabled, wasForcedOff;
        private ShadowCastingMode shadows;

        internal bool Owns(Camera value) { return camera != null && camera == value; }

        internal void Begin(Camera targetCamera, Renderer targetBody)
        {
            // Restoring first means a second Begin without an end event cannot overwrite the saved
            // originals with already-changed values.
            Restore();
            if (targetCamera == null || targetBody == null) return;
            camera = targetCamera;
            body = targetBody;
            wasEnabled = body.enabled;
            wasForcedOff = body.forceRenderingOff;
            shadows = body.shadowCastingMode;
            body.enabled = true;
            body.forceRenderingOff = false;
            // A ShadowsOnly renderer draws no visible geometry, so it is switched to On while this
            // camera renders.
            if (shadows == ShadowCastingMode.ShadowsOnly)
                body.shadowCastingMode = ShadowCastingMode.On;
        }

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
}
