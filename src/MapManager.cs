/*
 * Builds and drives an in-game map from a top-down orthographic camera. On enable it renders
 * floor, door and cutter layers into square render textures. A compute shader then combines them
 * with an explored-areas mask into an output texture, which a RawImage shows through a material
 * that LateUpdate feeds with zoom, rotation and player position. When UseNavMeshFloors supplies a
 * navmesh floor set, the compute pass is skipped and a texture composed for the player's floor is
 * shown instead. Markers keyed by target GameObject are placed each frame relative to the player,
 * and enemy markers are recycled through a pool. ShowMap and CloseMap fade the panel and flip a
 * reactive open flag that hands the mouse wheel to the zoom keys, while the explored mask is saved
 * by GPU readback and restored by blitting a loaded texture.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Installers.Base;
using Localization;
using Saves;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Storage;
using Controls;
using DALDELOR.Scripts.ToolsEngine;
using Progress;
using Scenes;
using Survival;
using TMPro;
using Zenject;

/// <summary>
/// Fields are spread through the class body, so several members used near the top are declared
/// further down.
/// </summary>
public class MapManager : BaseBehaviour, IMapManager, IBindable
{
    [Inject] private ILevelProgress _levelProgress;
    /// <summary>
    /// Used only by the save and load region at the end of the class.
    /// </summary>
    [Inject] private IStorageService _storageService;
    /// <summary>
    /// Supplies the localization key for the level title that Start shows.
    /// </summary>
    [Inject] private ISceneManager _sceneManager;

    [Header("Static Map Options")] 
    public bool useStaticMapGeometry = true;
    /// <summary>
    /// Sent to the compute shader as the integer 1 or 0.
    /// </summary>
    public bool doorBlocksLineOfSight = true;

    // Map Display Options
    public float rotationAngle = 0f;
    [Header("Map Display Options")]
    private float _zoomLevel = 4f;
    private float _zoomSpeed = 1f;
    private float _minZoom = 0.5f;
    private float _maxZoom = 4f;
    /// <summary>
    /// Fade durations in seconds, used by ShowMap and CloseMap for both the panel and the material
    /// transparency.
    /// </summary>
    private float mapShowDuration = 0.1f;
    private float mapHideDuration = 0.1f;
    public Ease mapTransitionEase = Ease.OutQuad;
    
    [Header("References")]
    public CanvasGroup mapPanel;
    public Camera mapCamera;
    public RawImage mapDisplay;
    public Material mapDisplayMaterial;
    /// <summary>
    /// Per-manager copy of mapDisplayMaterial, so the per-frame property writes do not change the
    /// shared material asset.
    /// </summary>
    private Material _mapDisplayMaterialInstance;

    /// <summary>
    /// Filled from the singleton in InitializeCoreDependencies when left unassigned in the
    /// inspector.
    /// </summary>
    public PPRHD_player_locomotion_rb player;
    
    public TextMeshProUGUI levelName;
    
    [Header("What to Render")]
    public LayerMask mapLayer;
    public LayerMask doorLayer;
    /// <summary>
    /// A zero mask skips the cutter capture and leaves its texture unbound in RenderMap.
    /// </summary>
    public LayerMask silhouetteCutterLayer;
    
    [Header("Reveal Settings")]
    public float playerRevealRadius = 15f;
    [Range(30, 120)] public int lineOfSightSteps = 60;
    
    /// <summary>
    /// Side length of every map render texture, and the scale for the player pixel position and the
    /// dispatch size. At 1024 the dispatch uses 128x128 groups.
    /// </summary>
    private int textureResolution = 1024;

    [Header("Colors & Indicators")]
    public Color floorSilhouetteColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    public Color backgroundColor = Color.clear;
    public Color playerIndicatorColor = Color.red;
    public Color exploredFloorColor = new Color(0.2f, 0.2f, 0.3f, 0.7f);
    public Color doorColor = Color.cyan;
    /// <summary>
    /// Divided by 500 before it reaches the material, so the default 5 becomes 0.01.
    /// </summary>
    public float playerIndicatorSize = 5f;

    // Map Markers
    [Header("Map Markers")]
    public RectTransform markerContainer;
    public GameObject markerPrefab;
    public MapMarkerTypes MapMarkerTypes;
    public float markerSize = 24f;
    /// <summary>
    /// World-unit height gap beyond which a flat-map marker counts as above or below the player and
    /// shows an arrow.
    /// </summary>
    public float heightThreshold = 5f;
    /// <summary>
    /// Rate at which marker alpha approaches its target each frame.
    /// </summary>
    public float alphaTransitionSpeed = 3f;
    /// <summary>
    /// Distance in world units the player must move before LateUpdate triggers another fog-of-war
    /// pass.
    /// </summary>
    [Range(0.05f, 1f)] public float updateThreshold = 0.1f;

    // Compute Shader Configuration
    [Header("Compute Shader (Fog-of-War)")]
    public ComputeShader mapComputeShader;

    [Header("Debug")]
    public bool debugMode = false;
    /// <summary>
    /// Inspector toggle that OnValidate consumes and resets.
    /// </summary>
    public bool clearExplorationData = false;

    /// <summary>
    /// Rebuilds all textures on every enable. Because CreateRenderTextures clears the new explored
    /// mask, exploration survives a disable and re-enable only if a pending load is applied.
    /// </summary>
    private void OnEnable()
    {
        InitializeMap();
    }

    private void OnDisable()
    {
        ReleaseRTs();
    }

    /// <summary>
    /// Besides freeing the textures, it passes an empty key list so the zoom keys stop holding the
    /// mouse wheel exclusively.
    /// </summary>
    private void OnDestroy()
    {
        ReleaseRTs();
        _navFloors?.Dispose();
        _inputMapper?.SetMouseWheelExclusive(Array.Empty<GameKey>());
    }

    /// <summary>
    /// Assigned in Construct, so the last manager constructed is the one exposed.
    /// </summary>
    public static IMapManager Instance { get; private set; }

    /// <summary>
    /// The subscription fires immediately with the current value (false), so the wheel starts
    /// unclaimed, and then again on every open-state change. AddTo ties its lifetime to this
    /// component.
    /// </summary>
    protected override void Construct()
    {
        Instance = this;

        _isMapOpened
            .Subscribe(opened => _inputMapper.SetMouseWheelExclusive(opened ? _zoomKeys : Array.Empty<GameKey>()))
            .AddTo(this);
    }

    // Zoom keys take the mouse wheel exclusively while the map is open.
    private static readonly GameKey[] _zoomKeys = { GameKey.ZoomIn, GameKey.ZoomOut };

    /// <summary>
    /// Adds the player marker with a zero position, which UpdateMapMarkers reads as "follow the
    /// target's live transform".
    /// </summary>
    private void Start()
    {
        levelName.text = Localization.LocalizationService.Localized(_sceneManager.ActiveSceneLocalizationKey);

        AddMapMarker(player.gameObject, Vector3.zero, MarkerType.Player);
    }

    /// <summary>
    /// Acts only after InitializeMap has created exploredRT. Resetting the flag makes the toggle a
    /// one-shot action.
    /// </summary>
    private void OnValidate()
    {
        // Editor-only feature: visually clear all explored data
        if (clearExplorationData && exploredRT != null)
        {
            ClearRT(exploredRT, Color.clear);
            clearExplorationData = false;
            RenderMap();
        }
    }

    // Hides tagged objects so they don't appear on map
    // Creates and sets up render textures for map layers
    // Renders geometry and door layers
    // Initializes map display and compute shader
    // Configures map camera and components
    // Restores hidden objects
    private void InitializeMap()
    {
        // setup initial alpha
        if (mapPanel != null)
        {
            // The map starts hidden. LateUpdate mirrors this alpha into the material's
            // transparency.
            mapPanel.alpha = 0f;
        }

        InitializeCoreDependencies();
        SetupMapCamera();

        // Objects with MELDEVO_NoMapObject are hidden only during the capture renders and are
        // re-enabled at the end of InitializeMap.
        var noMapObjects = FindObjectsByType<MELDEVO_NoMapObject>(FindObjectsSortMode.None);
        foreach (var obj in noMapObjects)
        {
            obj.gameObject.SetActive(false);
        }

        CreateRenderTextures();
        RenderInitialMapData();
        SetupMapDisplay();

        InitializeComputeShader();
        SetupHDRP();

        // Runs after CreateRenderTextures cleared the mask, so a save loaded before this enable is
        // applied now rather than lost.
        ApplyPendingExplorationData();
        
        // Init player pos tracking
        lastPlayerPos = player.transform.position;
        // Seeds the facing reference so the first LateUpdate measures turns from the pose at
        // enable time.
        lastPlayerForward = player.Orientation.forward;

        // Produces the first composite while the camera is still enabled for the capture passes.
        RenderMap();
        
        // Disable map camera after initialization
        mapCamera.enabled = false;
        
        foreach (var obj in noMapObjects)
        {
            obj.gameObject.SetActive(true);
        }
        
        // SetupMapDisplay has just pointed the display at outputRT, so nav mode re-frames the
        // camera and swaps the floor texture back in.
        if (_navFloors != null)
            ApplyNavFloors();
    }

    /// <summary>
    /// Fills in references that were not assigned in the inspector and leaves the camera enabled
    /// for the capture renders.
    /// </summary>
    private void InitializeCoreDependencies()
    {
        if (player == null)
        {
            player = Singleton<PPRHD_player_locomotion_rb>.Instance;
        }

        if (mapCamera == null)
        {
            mapCamera = GameObject.FindWithTag("MinimapCamera").GetComponent<Camera>();
        }
        // Enabled only for the duration of InitializeMap; it is switched off again at its end.
        mapCamera.enabled = true;

        // Ensure door layer is properly set
        if (doorLayer.value == 0)
        {
            // NameToLayer returns -1 when no layer has that name, which leaves the mask at zero
            // and only logs a warning.
            int doorLayerIndex = LayerMask.NameToLayer("MELDEVO_Door");
            if (doorLayerIndex != -1)
            {
                // Converts the layer index to its mask bit; layer 9, for example, becomes 512.
                doorLayer = 1 << doorLayerIndex; // Set doorLayer to MELDEVO_Door layer
                if (debugMode)
                    Debug.Log($"Door layer automatically set to layer {doorLayerIndex} (MELDEVO_Door)");
            }
            else
            {
                Debug.LogWarning("Could not find MELDEVO_Door layer. Please set it manually.");
            }
        }
    }

    /// <summary>
    /// Orthographic projection with a square aspect makes world X and Z map uniformly onto the
    /// square render textures.
    /// </summary>
    private void SetupMapCamera()
    {
        mapCamera.orthographic = true;
        mapCamera.aspect = 1f;

        // Further framing comes from the MinimapCamera component on the same object.
        mapCamera.GetComponent<MinimapCamera>().SetupMinimapCamera();
        mapCamera.backgroundColor = backgroundColor;
        mapCamera.cullingMask = mapLayer;
        mapCamera.clearFlags = CameraClearFlags.SolidColor;
    }

    // Creates the render textures for the different map data
    // Clears exploration and silhouette textures
    private void CreateRenderTextures()
    {
        // All five textures share the size, format and filtering chosen in MakeRT.
        floorRT = MakeRT();
        doorRT  = MakeRT();
        exploredRT = MakeRT();
        outputRT = MakeRT();
        silhouetteCutterRT = MakeRT(); // Create render texture for silhouette cutter geometry
        
        // Only the explored and cutter textures are cleared. Floor and door are overwritten by
        // camera renders, and output is written by the dispatch.
        ClearRT(exploredRT, Color.clear);
        ClearRT(silhouetteCutterRT, Color.clear);
    }

    // Uses floor mask shader to capture geometry
    // Captures door layer separately
    // Captures silhouette cutter geometry separately
    private void RenderInitialMapData()
    {
        // Floors first using floor mask shader to capture all geometry
        Shader floorMaskShader = Shader.Find("Hidden/MinimapFloorMask");
        // The replacement shader applies to every object in the mapLayer mask for this render
        // only. It is reset right after, so the door and cutter passes draw with their normal
        // shaders.
        mapCamera.SetReplacementShader(floorMaskShader, null);
        mapCamera.targetTexture = floorRT;
        mapCamera.Render();
        mapCamera.ResetReplacementShader();

        // Doors on their own target
        mapCamera.targetTexture = doorRT;
        // The camera's clear settings from SetupMapCamera apply to each pass, so doorRT holds only
        // door-layer geometry over the background colour.
        mapCamera.cullingMask = doorLayer;
        mapCamera.Render();
        
        // Render door silhouette cutter geometry on top
        if (silhouetteCutterLayer.value != 0)
        {
            // Skipped when the cutter mask is zero, leaving silhouetteCutterRT at the transparent
            // clear from CreateRenderTextures.
            mapCamera.targetTexture = silhouetteCutterRT;
            mapCamera.cullingMask = silhouetteCutterLayer;
            mapCamera.Render();
        }

        // Restore culling & clear target
        mapCamera.cullingMask = mapLayer;
        // Without resetting the target, the camera would keep drawing into the last capture
        // texture.
        mapCamera.targetTexture = null;
    }

    /// <summary>
    /// Without a display this does nothing, so the material instance stays null and every later
    /// material write is skipped.
    /// </summary>
    private void SetupMapDisplay()
    {
        if (mapDisplay == null) return;
        
        mapDisplay.texture = outputRT;
        // Copy of the assigned material, so per-manager parameters stay local.
        _mapDisplayMaterialInstance = new Material(mapDisplayMaterial);
        mapDisplay.material = _mapDisplayMaterialInstance;
        _mapDisplayMaterialInstance.SetFloat("_UsePointFiltering", 1.0f);
        
        // Set player forward and UV position
        Vector3 forward = player.Orientation.forward;
        // Drops the vertical part before normalizing; a forward of (0.6, 0.8, 0) becomes (1, 0,
        // 0).
        Vector3 flatForward = new Vector3(forward.x, 0, forward.z).normalized;
        // Viewport coordinates run 0 to 1 across the camera's square, so a player at the camera
        // centre gives (0.5, 0.5).
        Vector3 playerViewportPos = mapCamera.WorldToViewportPoint(player.transform.position);
        
        _mapDisplayMaterialInstance.SetFloat("_ZoomLevel", ZoomLevel);
        _mapDisplayMaterialInstance.SetFloat("_RotationAngle", rotationAngle);
        _mapDisplayMaterialInstance.SetFloat("_PlayerForwardX", flatForward.x);
        _mapDisplayMaterialInstance.SetFloat("_PlayerForwardZ", flatForward.z);
        _mapDisplayMaterialInstance.SetFloat("_PlayerPositionX", playerViewportPos.x);
        _mapDisplayMaterialInstance.SetFloat("_PlayerPositionY", playerViewportPos.y);
        _mapDisplayMaterialInstance.SetColor("_PlayerIndicatorColor", playerIndicatorColor);
        _mapDisplayMaterialInstance.SetFloat("_PlayerIndicatorSize", playerIndicatorSize / 500f);

        // Starts the material transparency in step with the panel, which InitializeMap set to 0.
        _mapDisplayMaterialInstance.SetFloat("_Transparency", mapPanel.alpha);
        
        _mapDisplayMaterialInstance.SetFloat("_PlayerPositionX", playerViewportPos.x);
        _mapDisplayMaterialInstance.SetFloat("_PlayerPositionY", playerViewportPos.y);
        _mapDisplayMaterialInstance.SetFloat("_Transparency", mapPanel.alpha);
        
        if (debugMode)
        {
            Debug.Log($"Map display set up. Zoom: {ZoomLevel}, Forward: ({flatForward.x}, {flatForward.z}), UV: ({playerViewportPos.x}, {playerViewportPos.y})");
        }
    }

    // Validates compute shader presence
    // Initializes shader kernel
    // Sets up shader resource IDs
    // Logs shader initialization info (if in debug mode)
    private void InitializeComputeShader()
    {
        // Any exception here is logged and swallowed, so initialization continues and RenderMap
        // relies on its own checks.
        try
        {
            // Returning here leaves the kernel and IDs unset. RenderMap separately checks for a
            // missing shader and falls back to a plain blit.
            if (mapComputeShader == null)
            {
                Debug.LogError("Compute Shader is not assigned! Please assign it in the inspector.");
                return;
            }
            
            kernel = mapComputeShader.FindKernel("CSMain");
            // IDs are cached once here and reused by every RenderMap dispatch.
            InitializeShaderPropertyIDs();
            
            if (debugMode)
            {
                Debug.Log($"Map texture resolution: {textureResolution}x{textureResolution}");
                Debug.Log($"Camera orthographic size: {mapCamera.orthographicSize}");
                Debug.Log($"World coverage: {mapCamera.orthographicSize * 2}x{mapCamera.orthographicSize * 2} units");
                Debug.Log($"Door layer mask: {doorLayer.value}");
                Debug.Log($"Using static map geometry: {useStaticMapGeometry}");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error setting up compute shader: {e.Message}");
        }
    }

    // Caches shader property IDs for efficiency
    // Maps texture and parameter names to integer references
    private void InitializeShaderPropertyIDs()
    {
        // These names must match the compute shader's properties; a mismatched name leaves that
        // shader input unset.
        geometryTexID = Shader.PropertyToID("_GeometryTexture");
        doorMaskTexID = Shader.PropertyToID("_DoorMaskTexture");
        exploredTexID = Shader.PropertyToID("_ExploredAreasTexture");
        outputTexID = Shader.PropertyToID("_OutputTexture");
        silhouetteCutterTexID = Shader.PropertyToID("_SilhouetteCutterTexture");
        playerPosID = Shader.PropertyToID("_PlayerPosition");
        playerRadID = Shader.PropertyToID("_PlayerRadius");
        mapBgColorID = Shader.PropertyToID("_MapBackgroundColor");
        geometryColorID = Shader.PropertyToID("_GeometryColor");
        doorColorID = Shader.PropertyToID("_DoorColor");
        texWidthID = Shader.PropertyToID("_TextureWidth");
        texHeightID = Shader.PropertyToID("_TextureHeight");
        losStepsID = Shader.PropertyToID("_LineOfSightSteps");
        exploredFloorColorID = Shader.PropertyToID("_ExploredFloorColor");
        doorBlocksLosID = Shader.PropertyToID("_DoorBlocksLineOfSight");
    }

    /// <summary>
    /// HDRP clears by its own camera data rather than only Camera.clearFlags, so the background
    /// colour is applied there too. An existing HDAdditionalCameraData is reused, otherwise one is
    /// added.
    /// </summary>
    private void SetupHDRP()
    {
        var hd = mapCamera.GetComponent<HDAdditionalCameraData>() ?? mapCamera.gameObject.AddComponent<HDAdditionalCameraData>();
        hd.clearColorMode = HDAdditionalCameraData.ClearColorMode.Color; // honors camera backgroundColor
        hd.backgroundColorHDR = backgroundColor;
    }

    /// <summary>
    /// Random-write access lets the compute shader write into these textures. Point filtering keeps
    /// pixel edges hard, and clamping stops reads at the border from wrapping. The depth argument 0
    /// means no depth buffer.
    /// </summary>
    private RenderTexture MakeRT()
    {
        var rt = new RenderTexture(textureResolution, textureResolution, 0, RenderTextureFormat.ARGB32)
        {
            enableRandomWrite = true
        };
        rt.filterMode = FilterMode.Point;
        rt.wrapMode = TextureWrapMode.Clamp;
        rt.Create();
        return rt;
    }

    /// <summary>
    /// Clears colour only and restores whichever render target was active before, so callers'
    /// render state is unchanged.
    /// </summary>
    private void ClearRT(RenderTexture rt, Color c)
    {
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = rt;
        GL.Clear(false, true, c);
        RenderTexture.active = previous;
    }

    /// <summary>
    /// Release frees GPU memory but keeps the references; later null checks still pass, and MakeRT
    /// replaces the textures on the next enable.
    /// </summary>
    private void ReleaseRTs()
    {
        if (floorRT != null) floorRT.Release();
        if (doorRT != null) doorRT.Release();
        if (exploredRT != null) exploredRT.Release();
        if (outputRT != null) outputRT.Release();
        if (silhouetteCutterRT != null) silhouetteCutterRT.Release();
    }

    /// <summary>
    /// Input is read only while the open flag is set. GetKeyDown makes each press one step: from 4
    /// with speed 1, ZoomOut gives 3, 2, 1 and then 0.5 at the clamp.
    /// </summary>
    private void Update()
    {
        if (_isMapOpened.Value)
        {
            if (_input.GetKeyDown(GameKey.ZoomIn)) AdjustZoom(_zoomSpeed);
            if (_input.GetKeyDown(GameKey.ZoomOut)) AdjustZoom(-_zoomSpeed);
            
            // Back closes the map by stopping the running map ability.
            if (_input.GetKeyDown(GameKey.Back) && 
                player != null && 
                player.Abilities.Get(AbilityType.Map).IsAbilityRunning)
            {
                player.Abilities.Get(AbilityType.Map).StopAbility();
            }
        }
    }

    /// <summary>
    /// UI pixels per world unit, recomputed on every UpdateMapMarkers call.
    /// </summary>
    private float worldToMapScale;
    /// <summary>
    /// Centre of the display rect in its local units, used as the origin for marker positions.
    /// </summary>
    private Vector2 mapCenter;

    /// <summary>
    /// Each frame it syncs transparency, checks for movement and turning, pushes player data to the
    /// material, places markers, and reruns the fog pass only when the raster map changed.
    /// </summary>
    private void LateUpdate()
    {
        bool playerMoved = false;

        // While a fade tween on the panel is running, ShowMap and CloseMap drive the material
        // transparency themselves, so this copy is skipped.
        if (_mapDisplayMaterialInstance != null && !DOTween.IsTweening(mapPanel))
        {
            _mapDisplayMaterialInstance.SetFloat("_Transparency", mapPanel.alpha);
        }

        // Nav floor map: only updated while visible, no compute pass; the floor
        // texture is recomposed when the player's floor changes.
        if (_navFloors != null)
        {
            // A hidden nav map skips everything below, including marker placement and material
            // updates.
            if (!IsMapVisible) return;

            UpdateNavFloor();
        }

        // Update player position tracking for raster map regeneration
        if (Vector3.Distance(player.transform.position, lastPlayerPos) > updateThreshold)
        {
            // lastPlayerPos advances only when the threshold is crossed, so slow movement adds up.
            // At 0.04 units per frame, the third frame (0.12 > 0.1) triggers a pass.
            playerMoved = true;
            lastPlayerPos = player.transform.position;
        }

        // Flattened facing used for both the turn test and marker rotation.
        Vector3 playerForward = player.Orientation.forward;
        Vector3 flatForward = new Vector3(playerForward.x, 0, playerForward.z).normalized;
        
        // The clamp keeps Acos inside its domain when rounding pushes the dot product slightly
        // past ±1. Turning from (0,0,1) to (0.1,0,0.995) measures about 5.7 degrees and counts as
        // a turn.
        float angleDiff = Mathf.Acos(Mathf.Clamp(Vector3.Dot(flatForward, lastPlayerForward.normalized), -1f, 1f)) * Mathf.Rad2Deg;
        if (angleDiff > 5.0f)
        {
            playerMoved = true;
            lastPlayerForward = flatForward;
            
            // Atan2(x, z) measures the heading clockwise from +Z: facing +X gives 90 and facing -Z
            // gives 180.
            float newRotationAngle = Mathf.Atan2(flatForward.x, flatForward.z) * Mathf.Rad2Deg;
            rotationAngle = newRotationAngle;
            
            if (debugMode)
            {
                Debug.Log($"Updated player forward: {flatForward}, angle: {rotationAngle} degrees");
            }
        }
        
        if (_mapDisplayMaterialInstance != null)
        {
            // The material receives the negated flattened forward here, unlike the unnegated value
            // sent in SetupMapDisplay.
            _mapDisplayMaterialInstance.SetFloat("_PlayerForwardX", -flatForward.x);
            _mapDisplayMaterialInstance.SetFloat("_PlayerForwardZ", -flatForward.z);
            _mapDisplayMaterialInstance.SetFloat("_RotationAngle", rotationAngle);
            _mapDisplayMaterialInstance.SetColor("_PlayerIndicatorColor", playerIndicatorColor);
            _mapDisplayMaterialInstance.SetFloat("_PlayerIndicatorSize", playerIndicatorSize / 500f);
            
            _mapDisplayMaterialInstance.SetFloat("_PlayerForwardX", -flatForward.x);
            _mapDisplayMaterialInstance.SetFloat("_PlayerForwardZ", -flatForward.z);
            
            // Recomputed every frame, so the indicator follows the player even when no fog pass
            // runs.
            Vector3 playerViewportPos = mapCamera.WorldToViewportPoint(player.transform.position);
            _mapDisplayMaterialInstance.SetFloat("_PlayerPositionX", playerViewportPos.x);
            _mapDisplayMaterialInstance.SetFloat("_PlayerPositionY", playerViewportPos.y);
            
            if (debugMode)
            {
                Debug.Log($"Player UV position: ({playerViewportPos.x}, {playerViewportPos.y})");
            }
        }
        
        // Markers use the current flattened facing, not rotationAngle, which changes only on turns
        // over 5 degrees.
        UpdateMapMarkers(flatForward);

        // The fog recompute is tied to the movement and turn thresholds and never runs in
        // nav-floor mode.
        if (playerMoved && _navFloors == null)
        {
            RenderMap();
        }
    }

    /// <summary>
    /// Compares the floor index for the player's height with the floor the texture currently shows,
    /// and recomposes only when they differ.
    /// </summary>
    private void UpdateNavFloor()
    {
        _playerFloor = _navFloors.FloorOf(player.transform.position.y);
        if (_playerFloor != _navFloors.ShownFloor)
            _navFloors.Compose(_playerFloor, exploredFloorColor, floorSilhouetteColor);
    }

    /// <summary>
    /// Each marker's XZ offset from the player is rotated by the heading and scaled by UI pixels
    /// per world unit times zoom. With a 512-wide display and orthographic size 50 the scale is
    /// 5.12, so a marker 10 units ahead at zoom 2 sits 102.4 units from the centre.
    /// </summary>
    private void UpdateMapMarkers(Vector3 playerForward)
    {
        if (markerContainer == null) return;
        
        mapCenter = new Vector2(
            mapDisplay.rectTransform.rect.width / 2f,
            mapDisplay.rectTransform.rect.height / 2f
        );
        
        float worldWidth = mapCamera.orthographicSize * 2f;
        worldToMapScale = mapDisplay.rectTransform.rect.width / worldWidth;
        
        // Heading in radians from the flattened facing; the degree conversions cancel out.
        float rotationRadians = Mathf.Atan2(playerForward.x, playerForward.z) * Mathf.Rad2Deg * Mathf.Deg2Rad;
        
        foreach (var marker in mapMarkers)
        {
            var markerObject = marker.Key;
            var mapMarker = marker.Value;
            
            // Destroyed targets compare equal to null here. They are skipped now and removed by
            // RemoveNullMarkers after the loop.
            if (markerObject == null) continue;

            // A marker of the wrong type, or one whose target is inactive, has its UI hidden and
            // is not positioned.
            if (_navFloors != null)
            {
                // only nav-map marker types are shown on the nav floor map
                bool show = IsNavMapMarker(mapMarker.MarkerType) && markerObject.activeInHierarchy;
                var go = mapMarker.uiElement.gameObject;
                if (go.activeSelf != show) go.SetActive(show);
                if (!show) continue;
            }
            
            // A zero stored position means "follow the target's transform", and any other value is
            // a fixed world point. A marker placed exactly at the world origin therefore tracks
            // its target instead.
            Vector3 targetPosition = mapMarker.position != Vector3.zero ? mapMarker.position : markerObject.transform.position;
            GetMarkerLevel(targetPosition, out int heightDifference, out float targetAlpha);

            // Drop-down / Up arrows:
            if (mapMarker.MarkerType != MarkerType.SecretDone)
            {
                // SecretDone markers keep their arrows and alpha unchanged.
                mapMarker.MapMarkerUIInstance.UpArrow.SetActive(heightDifference > 0);
                mapMarker.MapMarkerUIInstance.DownArrow.SetActive(heightDifference < 0);
                // Frame-rate-scaled easing: at 60 fps with speed 3, each frame covers 5 percent of
                // the remaining gap.
                mapMarker.currentAlpha = Mathf.Lerp(mapMarker.currentAlpha, targetAlpha, Time.deltaTime * alphaTransitionSpeed);
                mapMarker.MapMarkerUIInstance.CanvasGroup.alpha = mapMarker.currentAlpha;
            }

            // Uses the same zero-means-follow rule as targetPosition.
            Vector3 relativePosition = mapMarker.position - player.transform.position;
            if (mapMarker.position == Vector3.zero)
            {
                relativePosition = markerObject.transform.position - player.transform.position;
            }

            Vector2 mapPosition = new Vector2(relativePosition.x, relativePosition.z);
            Vector2 rotatedPosition = new Vector2(
                mapPosition.x * Mathf.Cos(rotationRadians) - mapPosition.y * Mathf.Sin(rotationRadians),
                mapPosition.x * Mathf.Sin(rotationRadians) + mapPosition.y * Mathf.Cos(rotationRadians)
            );

            // Zoom enlarges offsets around the centre, so higher zoom spreads markers farther
            // apart.
            rotatedPosition *= worldToMapScale * ZoomLevel;
            mapMarker.uiElement.anchoredPosition = mapCenter + rotatedPosition;

            if (markerObject == player.gameObject)
            {
                // Shifts the player icon below its anchor by zoom times 8, clamped: zoom 0.5 gives
                // 16, 3 gives 24 and 4 gives 32.
                float offsetY = Mathf.Clamp(ZoomLevel * 8f, 16f, 32f);
                mapMarker.iconImage.transform.localPosition = new Vector3(0, -offsetY, 0);
            }

            // Size
            float sizeValue = Mathf.Lerp(32f, 64f, ZoomLevel / 4f) * mapMarker.sizeScale;
            // Size runs from 32 to 64 across zoom 0 to 4, times the marker's sizeScale; zoom 1
            // gives 40 and zoom 4 gives 64. This overwrites the markerSize set in AddMapMarker.
            mapMarker.uiElement.sizeDelta = new Vector2(sizeValue, sizeValue);

            // Runs for every positioned marker; non-keycard types return immediately.
            UpdateKeyCardDoorPulsing(mapMarker);
        }


        RemoveNullMarkers();
        // Keeps the player marker drawn above markers added or re-parented this frame.
        EnsurePlayerMarkerAtBottom();
    }

    // Collected dead targets, flushed once after enumeration -- removing mid-loop would
    // invalidate the dictionary enumerator. Reused to avoid a per-frame allocation.
    private readonly List<GameObject> _deadMarkerTargets = new List<GameObject>();

    /// <summary>
    /// Runs after the positioning loop, so destroyed targets were skipped there and are cleared
    /// here in one pass.
    /// </summary>
    private void RemoveNullMarkers()
    {
        foreach (var marker in mapMarkers)
        {
            if (marker.Key == null)
            {
                _deadMarkerTargets.Add(marker.Key);
                // Pulse tweens are killed and UI is pooled or destroyed during the scan; only the
                // dictionary removal is deferred.
                ReleaseMarkerUI(marker.Value);
            }
        }

        if (_deadMarkerTargets.Count == 0) return;

        foreach (var target in _deadMarkerTargets)
        {
            mapMarkers.Remove(target);
        }
        _deadMarkerTargets.Clear();
    }

    // Nav maps compare navmesh floors; flat maps use the height threshold.
    private void GetMarkerLevel(Vector3 targetPosition, out int level, out float alpha)
    {
        // Nav maps give -1, 0 or 1 from the floor difference. Markers on any other floor share one
        // fixed alpha.
        if (_navFloors != null)
        {
            level = Math.Sign(_navFloors.FloorOf(targetPosition.y) - _playerFloor);
            alpha = level == 0 ? 1f : _otherFloorMarkerAlpha;
            return;
        }

        float heightDifference = targetPosition.y - player.transform.position.y;
        // With threshold 5, a target 12 units above gives level 1 and alpha 1 - 12/50 = 0.76. One
        // 60 below gives -1 and alpha clamped to 0.2. One 3 above gives 0 and alpha 1.
        level = heightDifference > heightThreshold ? 1 : (heightDifference < -heightThreshold ? -1 : 0);
        alpha = level == 0 ? 1f : Mathf.Clamp(1f - (Mathf.Abs(heightDifference) / 50f), 0.2f, 1f);
    }

    // Nav maps show only the player and enemy markers.
    private static bool IsNavMapMarker(MarkerType type) =>
        type == MarkerType.Player || type == MarkerType.Enemy;

    /// <summary>
    /// The pulse tween is killed first, so it stops scaling an icon that is about to be pooled or
    /// destroyed.
    /// </summary>
    private void ReleaseMarkerUI(MapMarker marker)
    {
        if (marker.pulseTween != null)
        {
            marker.pulseTween.Kill();
            marker.pulseTween = null;
        }
        if (marker.uiElement == null) return;

        // Enemy markers are pooled for reuse; all others are destroyed.
        if (marker.MarkerType == MarkerType.Enemy)
        {
            // Pooled objects stay parented under the marker container, inactive, until
            // TakePooledMarker reactivates them.
            marker.uiElement.gameObject.SetActive(false);
            _enemyMarkerPool.Push(marker.uiElement.gameObject);
        }
        else
        {
            Destroy(marker.uiElement.gameObject);
        }
    }

    /// <summary>
    /// Skips pooled entries that have since been destroyed. It returns null for non-enemy types or
    /// an empty pool, and AddMapMarker then creates a new object.
    /// </summary>
    private GameObject TakePooledMarker(MarkerType markerType)
    {
        while (markerType == MarkerType.Enemy && _enemyMarkerPool.Count > 0)
        {
            GameObject go = _enemyMarkerPool.Pop();
            if (go == null) continue;

            go.SetActive(true);
            return go;
        }
        return null;
    }

    // Margin around the navmesh bounds when framing the map camera.
    private const float NavMapMargin = 10f;

    /// <summary>
    /// Null means the raster fog-of-war map. Non-null switches LateUpdate, marker visibility,
    /// ShowMap's survival check and the lore unlock to nav-floor behaviour.
    /// </summary>
    private MapNavMeshFloors _navFloors;
    /// <summary>
    /// Floor index of the player, refreshed by UpdateNavFloor while the map is visible and set in
    /// UseNavMeshFloors.
    /// </summary>
    private int _playerFloor;

    // Switches the map to a navmesh floor map composed for the player's floor.
    public void UseNavMeshFloors(Bounds area, float baseY, float floorHeight)
    {
        // An empty floor set returns early and keeps whichever mode was active before.
        var floors = new MapNavMeshFloors(area, baseY, floorHeight);

        if (floors.IsEmpty)
        {
            Debug.LogWarning("[MapManager] no navmesh inside the map bounds, map stays off");
            return;
        }

        // The previous floor set is disposed only once the new one is known to have content.
        _navFloors?.Dispose();
        _navFloors = floors;
        // Framing comes before Rasterize, which is given the camera to render from.
        FrameNavCamera();

        floors.Rasterize(mapCamera, textureResolution);

        // The first composition uses the player's current floor.
        _playerFloor = floors.FloorOf(player.transform.position.y);
        floors.Compose(_playerFloor, exploredFloorColor, floorSilhouetteColor);

        if (mapDisplay != null)
            mapDisplay.texture = floors.Texture;
    }

    // Restores the nav floor camera framing and display texture after re-initialization.
    private void ApplyNavFloors()
    {
        // Re-applies framing and texture after a re-initialization has reset them.
        FrameNavCamera();
        if (mapDisplay != null)
            mapDisplay.texture = _navFloors.Texture;
    }

    /// <summary>
    /// Centres the camera above the top of the content bounds and fits the larger horizontal extent
    /// plus a margin. Bounds 80 by 40 give extents 40 and 20, so the orthographic size is 50 and
    /// the view covers 100 units.
    /// </summary>
    private void FrameNavCamera()
    {
        var b = _navFloors.ContentBounds;
        var c = b.center;
        mapCamera.transform.position = new Vector3(c.x, b.max.y + NavMapMargin, c.z);
        mapCamera.orthographicSize = Mathf.Max(b.extents.x, b.extents.z) + NavMapMargin;
    }

    private bool IsPositionWithinMapBounds(Vector2 position, Vector2 center)
    {
        float radius = mapDisplay.rectTransform.rect.width / 2f;
        return Vector2.Distance(position, center) <= radius;
    }

    /// <summary>
    /// Without a compute shader, the floor capture is copied to the output unchanged, with no fog
    /// applied.
    /// </summary>
    private void RenderMap()
    {
        if (mapComputeShader == null)
        {
            Debug.LogWarning("No compute shader assigned, falling back to simple blit");
            Graphics.Blit(floorRT, outputRT);
            return;
        }

        try
        {
            // Render doors
            if (!useStaticMapGeometry && doorLayer.value != 0)
            {
                // Re-captures doors each pass only when static geometry is off, for example so
                // moved doors show up.
                mapCamera.targetTexture = doorRT;
                mapCamera.cullingMask = doorLayer;
                mapCamera.Render();

                // Restore for next frame
                mapCamera.cullingMask = mapLayer;
                mapCamera.targetTexture = null;
            }
            
            // Render silhouette cutter geometry
            if (!useStaticMapGeometry && silhouetteCutterLayer.value != 0)
            {
                // The cutter layer is re-captured under the same rule as the doors.
                mapCamera.targetTexture = silhouetteCutterRT;
                mapCamera.cullingMask = silhouetteCutterLayer;
                mapCamera.Render();

                // Restore for next frame
                mapCamera.cullingMask = mapLayer;
                mapCamera.targetTexture = null;
            }
            
            // With 1024 pixels and orthographic size 50, the scale is 10.24 pixels per unit, so a
            // radius of 15 becomes 153.6 pixels.
            float textureWidth = floorRT.width;
            float worldSize = mapCamera.orthographicSize * 2f;
            float worldToPixelScale = textureWidth / worldSize;
            float pixelRevealRadius = playerRevealRadius * worldToPixelScale;
            
            // Compute UVs & world position
            Vector3 playerViewportPos = mapCamera.WorldToViewportPoint(player.transform.position);
            // Rounded to whole pixels; viewport (0.5, 0.25) becomes (512, 256).
            Vector2 playerPixelPos = new Vector2(
                Mathf.Round(playerViewportPos.x * textureResolution),
                Mathf.Round(playerViewportPos.y * textureResolution)
            );

            // This stores the unflattened forward in lastPlayerForward, and the next LateUpdate
            // measures its turn angle against it.
            Vector3 forward = player.Orientation.forward;
            
            // Track player forward movement
            lastPlayerForward = forward;

            // Validate kernel index before dispatching
            if (kernel < 0)
            {
                // Falls back to an unfogged blit when the kernel index is negative.
                Debug.LogError("Invalid kernel index. Make sure the compute shader has a 'CSMain' kernel.");
                Graphics.Blit(floorRT, outputRT);
                return;
            }

            // Set compute shader parameters
            mapComputeShader.SetTexture(kernel, geometryTexID, floorRT);
            // All four textures need random-write access from MakeRT, since the shader may write
            // to them.
            mapComputeShader.SetTexture(kernel, doorMaskTexID, doorRT);
            mapComputeShader.SetTexture(kernel, exploredTexID, exploredRT);
            mapComputeShader.SetTexture(kernel, outputTexID, outputRT);
            
            // Set silhouette cutter texture if we're using it
            if (silhouetteCutterLayer.value != 0)
            {
                // The cutter texture is bound only when its layer mask is set.
                mapComputeShader.SetTexture(kernel, silhouetteCutterTexID, silhouetteCutterRT);
            }

            // The Vector2 widens to a Vector4 with z and w set to 0.
            mapComputeShader.SetVector(playerPosID, playerPixelPos);
            mapComputeShader.SetFloat(playerRadID,  pixelRevealRadius);

            // Colours are passed as vectors, in RGBA order.
            mapComputeShader.SetVector(mapBgColorID, backgroundColor);
            mapComputeShader.SetVector(geometryColorID, floorSilhouetteColor);
            mapComputeShader.SetVector(doorColorID, doorColor);
            mapComputeShader.SetVector(exploredFloorColorID, exploredFloorColor);
            // Passed as 1 or 0 because the flag goes through an integer property.
            mapComputeShader.SetInt(doorBlocksLosID, doorBlocksLineOfSight ? 1 : 0);
            mapComputeShader.SetInt(texWidthID, textureResolution);
            mapComputeShader.SetInt(texHeightID, textureResolution);
            mapComputeShader.SetInt(losStepsID, lineOfSightSteps);

            // Integer division gives the texture middle, 512 for 1024.
            int centerPosID = Shader.PropertyToID("_CenterPosition");
            mapComputeShader.SetVector(centerPosID, new Vector4(
                textureResolution / 2, textureResolution / 2, 0f, 0f
            ));

            // Dispatch
            int threadGroups = Mathf.CeilToInt(textureWidth / 8f);
            if (debugMode)
            {
                Debug.Log($"Dispatching compute shader with {threadGroups} thread groups");
            }
            // Group counts are the texture width divided by 8, rounded up, in both axes, so the
            // grid covers the texture in 8x8 tiles.
            mapComputeShader.Dispatch(kernel, threadGroups, threadGroups, 1);

        }
        catch (Exception e)
        {
            // Any failure in the pass logs and falls back to the unfogged blit.
            Debug.LogError($"Error in RenderMap: {e.Message}\n{e.StackTrace}");
            Graphics.Blit(floorRT, outputRT);
        }
    }

    /// <summary>
    /// In survival mode only the raster map is blocked; the nav map still opens. Killing the panel
    /// tweens first drops a pending CloseMap fade along with its OnComplete, which would otherwise
    /// reset the open flag.
    /// </summary>
    public void ShowMap()
    {
        if (_navFloors == null && SurvivalMode.Instance != null && SurvivalMode.Instance.IsEnabled)
            return;

        DOTween.Kill(mapPanel);
        // Set before the fade, so the zoom keys claim the wheel and Update handles input
        // immediately.
        _isMapOpened.Value = true;

        mapPanel.DOFade(1f, mapShowDuration).SetEase(mapTransitionEase);
        
        if (_mapDisplayMaterialInstance != null)
        {
            // The fade starts from the material's current value, so interrupting a close mid-fade
            // continues from there instead of jumping.
            float currentTransparency = _mapDisplayMaterialInstance.GetFloat("_Transparency");
            DOTween.To(() => currentTransparency, 
                      x => { 
                          _mapDisplayMaterialInstance.SetFloat("_Transparency", x);
                          currentTransparency = x;
                      }, 
                      1f, mapShowDuration)
                      .SetEase(mapTransitionEase);
        }

        // The lore unlock runs on every raster-map open, not on nav-map opens.
        if (_navFloors == null)
            Singleton<PPRHD_Game>.Instance.UnlockLore("lore_node_map");
    }

    /// <summary>
    /// The open flag clears only when the fade finishes. Until then, zoom and Back still work and
    /// the wheel stays claimed.
    /// </summary>
    public void CloseMap()
    {
        DOTween.Kill(mapPanel);
        mapPanel.DOFade(0f, mapHideDuration).SetEase(mapTransitionEase)
            .OnComplete(() => _isMapOpened.Value = false);

        if (_mapDisplayMaterialInstance != null)
        {
            float currentTransparency = _mapDisplayMaterialInstance.GetFloat("_Transparency");
            DOTween.To(() => currentTransparency, 
                      x => { 
                          _mapDisplayMaterialInstance.SetFloat("_Transparency", x);
                          currentTransparency = x;
                      }, 
                      0f, mapHideDuration)
                      .SetEase(mapTransitionEase);
        }
    }
    
    /// <summary>
    /// Clamped on write; at 0.5, adding -1 stays at 0.5.
    /// </summary>
    public void AdjustZoom(float amount)
    {
        _zoomLevel = Mathf.Clamp(_zoomLevel + amount, _minZoom, _maxZoom);
        
        if (_mapDisplayMaterialInstance != null)
        {
            _mapDisplayMaterialInstance.SetFloat("_ZoomLevel", ZoomLevel);
        }
        
        if (debugMode)
        {
            Debug.Log($"Zoom adjusted to: {ZoomLevel}");
        }
    }

    /// <summary>
    /// C# remainder keeps the sign, so the negative case is corrected: -30 becomes 330 and 370
    /// becomes 10.
    /// </summary>
    public void RotateMap(float degrees)
    {
        rotationAngle = (rotationAngle + degrees) % 360f;
        if (rotationAngle < 0) rotationAngle += 360f;
    
        if (_mapDisplayMaterialInstance != null)
        {
            _mapDisplayMaterialInstance.SetFloat("_RotationAngle", rotationAngle);
        }
    
        if (debugMode)
        {
            Debug.Log($"Map rotated to: {rotationAngle} degrees");
        }
    }
    
    /// <summary>
    /// Resets zoom to 1 rather than the initial 4.
    /// </summary>
    public void ResetMapView()
    {
        _zoomLevel = 1f;
        rotationAngle = 0f;
        
        if (_mapDisplayMaterialInstance != null)
        {
            _mapDisplayMaterialInstance.SetFloat("_ZoomLevel", ZoomLevel);
            _mapDisplayMaterialInstance.SetFloat("_RotationAngle", rotationAngle);
        }
        
        if (debugMode)
        {
            Debug.Log("Map view reset to defaults");
        }
    }

    /// <summary>
    /// A second call for the same target removes the old marker UI and builds a new one. A zero
    /// position makes the marker follow the target; any other position pins it to that world point.
    /// </summary>
    public MapMarker AddMapMarker(GameObject target, Vector3 position, MarkerType markerType, bool keepInScreenRange = false)
    {
        if (markerContainer == null)
        {
            Debug.LogWarning("Cannot add marker: marker container is not assigned");
            return null;
        }
        
        if (target == null)
        {
            Debug.LogWarning("Cannot add marker: target transform is null");
            return null;
        }
        
        if (mapMarkers.ContainsKey(target))
        {
            Debug.LogWarning($"Marker for {target.name} already exists. Updating existing marker.");
            RemoveMapMarker(target);
        }

        // Create new marker
        GameObject markerObj = TakePooledMarker(markerType);
        if (markerObj == null)
        {
            markerObj = markerPrefab != null ? 
                Instantiate(markerPrefab, markerContainer) : 
                CreateDefaultMarkerGameObject();
        }

        markerObj.name = "Marker_" + target.name;

        RectTransform markerRect = markerObj.GetComponent<RectTransform>();
        // Initial size only; UpdateMapMarkers resizes markers from zoom.
        markerRect.sizeDelta = new Vector2(markerSize, markerSize);

        MapMarker mapMarker = new MapMarker(target, markerRect, keepInScreenRange);
        
        if (mapMarker.iconImage != null)
        {
            Sprite sprite = null;
            // A type with no graphic leaves the sprite null, so the icon draws as a plain tinted
            // rectangle.
            this.MapMarkerTypes.MarkerGraphics.TryGetValue(markerType, out sprite);
            mapMarker.iconImage.sprite = sprite;
            if (markerType == MarkerType.SecretDone)
            {
                // SecretDone icons are drawn at half alpha.
                mapMarker.iconImage.color = new Color(1f, 1f, 1f, 0.5f);
            }
        }

        mapMarker.position = position;

        // Entries are keyed by target, so each target has at most one marker.
        mapMarkers[target] = mapMarker;

        if (markerType == MarkerType.Player)
        {
            //Move down so player icon doesn't get hidden every time
            markerRect.SetAsLastSibling();
        }
        else
        {
            //Move player marker to bottom every time a new one is added so it's always on top
            EnsurePlayerMarkerAtBottom();
        }
        
        //Critical for marker to be readded
        mapMarker.MarkerType = markerType;

        // Places the new marker right away so it doesn't sit at its default spot for a frame. A
        // hidden nav map skips this, as LateUpdate does.
        if (_navFloors == null || IsMapVisible)
        {
            UpdateMapMarkers(player.Orientation.forward);
        }

        return mapMarker;
    }

    /// <summary>
    /// The last sibling draws on top in the UI, so the player icon stays above every other marker.
    /// </summary>
    private void EnsurePlayerMarkerAtBottom()
    {
        if (player != null && mapMarkers.TryGetValue(player.gameObject, out var playerMarker) && playerMarker.uiElement != null)
        {
            playerMarker.uiElement.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Fallback when no prefab is assigned: a white Image parented without keeping its world
    /// position.
    /// </summary>
    private GameObject CreateDefaultMarkerGameObject()
    {
        GameObject markerObj = new GameObject("MapMarker", typeof(RectTransform), typeof(Image));
        markerObj.transform.SetParent(markerContainer, false);
        
        var image = markerObj.GetComponent<Image>();
        image.color = Color.white;
        image.rectTransform.sizeDelta = new Vector2(markerSize, markerSize);

        return markerObj;
    }

    /// <summary>
    /// Unknown targets and markers without an icon are ignored.
    /// </summary>
    public void UpdateMarkerIcon(GameObject target, Sprite icon)
    {
        if (!mapMarkers.TryGetValue(target, out var marker)) return;
        if (marker.iconImage == null) return;
        marker.iconImage.sprite = icon;
    }

    /// <summary>
    /// Also stores the colour on the marker itself, not only on its image.
    /// </summary>
    public void UpdateMarkerColor(GameObject target, Color color)
    {
        if (!mapMarkers.TryGetValue(target, out var marker)) return;
        if (marker.iconImage == null) return;

        marker.iconImage.color = color;
        marker.color = color;
    }

    /// <summary>
    /// Does nothing if the target has no marker.
    /// </summary>
    public void RemoveMapMarker(GameObject target)
    {
        if (mapMarkers.TryGetValue(target, out var marker))
        {
            ReleaseMarkerUI(marker);
            mapMarkers.Remove(target);
        }
    }
    
    /// <summary>
    /// Called for each marker every frame. It starts a pulse while the key is held, restarts it if
    /// it became inactive, and kills it and resets the scale once the key is gone.
    /// </summary>
    private void UpdateKeyCardDoorPulsing(MapMarker marker)
    {
        if (marker?.iconImage == null) return;
        
        if (!IsKeyCardDoorMarker(marker.MarkerType)) return;
        
        bool hasKey = HasKeyForMarker(marker.MarkerType);
        var iconRect = marker.iconImage.rectTransform;
        
        if (hasKey)
        {
            if (marker.pulseTween == null || !marker.pulseTween.IsActive())
            {
                marker.pulseTween = CreateKeyCardPulseTween(iconRect);
            }
        }
        else if (marker.pulseTween != null)
        {
            marker.pulseTween.Kill();
            marker.pulseTween = null;
            iconRect.localScale = Vector3.one;
        }
    }

    private static bool IsKeyCardDoorMarker(MarkerType type) =>
        type == MarkerType.YellowKeyCardDoor ||
        type == MarkerType.BlueKeyCardDoor ||
        type == MarkerType.RedKeyCardDoor;

    /// <summary>
    /// Any positive amount of the matching key counts. Without an inventory instance, every door
    /// reports no key.
    /// </summary>
    private static bool HasKeyForMarker(MarkerType type)
    {
        if (Singleton<PPRHD_player_inventory>.Instance == null) return false;
        
        switch (type)
        {
            case MarkerType.BlueKeyCardDoor:
                return Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(PPRHD_ResourceType.key_blue) > 0;
            case MarkerType.YellowKeyCardDoor:
                return Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(PPRHD_ResourceType.key_yellow) > 0;
            case MarkerType.RedKeyCardDoor:
                return Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(PPRHD_ResourceType.key_red) > 0;
            default:
                return false;
        }
    }

    /// <summary>
    /// Player through Inspect take implicit values 0 to 10. Values from None onward are pinned
    /// explicitly, so inserting an entry before None shifts only the implicit ones.
    /// </summary>
    public enum MarkerType
    {
        Player,
        DoorOpen,
        DoorClosed,
        DoorOpened,
        Target,
        Secret,
        SecretDone,
        Button,
        Shop,
        Letter,
        Inspect,
        None = 999_999_999,
        StartLevel = 1_000_000_000,
        EndLevel = 1_000_000_001,
        YellowKeyCardDoor = 1_000_000_002,
        BlueKeyCardDoor = 1_000_000_003,
        RedKeyCardDoor = 1_000_000_004,
        Enemy = 1_000_000_005,
    }
    
    /// <summary>
    /// Read-only view of the open flag; only ShowMap and CloseMap change it.
    /// </summary>
    public IReadOnlyReactiveProperty<bool> IsMapOpened => _isMapOpened;
    /// <summary>
    /// Still true during a close fade, because the panel alpha has not yet reached 0.
    /// </summary>
    private bool IsMapVisible => _isMapOpened.Value || (mapPanel != null && mapPanel.alpha > 0f);

    /// <summary>
    /// Destroys every marker's UI, enemy markers included, instead of returning them to the pool.
    /// </summary>
    public void ClearAllMarkers()
    {
        foreach (var marker in mapMarkers.Values)
        {
            if (marker.uiElement != null)
            {
                Destroy(marker.uiElement.gameObject);
            }
        }
        mapMarkers.Clear();
    }
    
    /// <summary>
    /// Uses rotationAngle rather than the live facing, with the same scale as UpdateMapMarkers.
    /// With rotation 0, scale 5.12 and zoom 1, a point 10 units along +X maps 51.2 units right of
    /// the centre.
    /// </summary>
    public Vector2 WorldToMapPosition(Vector3 worldPos)
    {
        if (mapDisplay == null) return Vector2.zero;
        
        Vector2 mapCenter = new Vector2(
            mapDisplay.rectTransform.rect.width / 2f,
            mapDisplay.rectTransform.rect.height / 2f
        );
        
        Vector3 relativePosition = worldPos - player.transform.position;
        Vector2 mapPosition = new Vector2(relativePosition.x, relativePosition.z);
        
        float rotationRadians = rotationAngle * Mathf.Deg2Rad;
        Vector2 rotatedPosition = new Vector2(
            mapPosition.x * Mathf.Cos(rotationRadians) - mapPosition.y * Mathf.Sin(rotationRadians),
            mapPosition.x * Mathf.Sin(rotationRadians) + mapPosition.y * Mathf.Cos(rotationRadians)
        );
        
        float worldWidth = mapCamera.orthographicSize * 2f;
        float worldToMapScale = mapDisplay.rectTransform.rect.width / worldWidth;
        rotatedPosition *= worldToMapScale * ZoomLevel;
        
        return mapCenter + rotatedPosition;
    }

    /// <summary>
    /// Check if a marker exists for the approved target GameObject
    /// </summary>
    public bool HasMarker(GameObject target) => target != null && mapMarkers.ContainsKey(target);

    /// <summary>
    /// Shared key-card door pulse: yoyo scale loop in unscaled time. The start position
    /// is seeded from unscaled time so freshly built tweens join the same phase.
    /// </summary>
    public static Tween CreateKeyCardPulseTween(RectTransform target)
    {
        // Returns no tween for a null target, and the caller then stores null.
        if (target == null) return null;
        target.localScale = Vector3.one;
        // Runs in unscaled time, so pulses continue while the game is paused, and it is linked to
        // the icon so it dies with it.
        var tween = target.DOScale(KeyCardPulseScale, KeyCardPulseDuration)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetLink(target.gameObject)
            .SetUpdate(true);
        // One grow-and-shrink cycle takes 1.2 seconds; at unscaled time 5.0 the tween jumps to 0.2
        // seconds into the grow half.
        const float CycleLength = KeyCardPulseDuration * 2f;
        tween.Goto(Time.unscaledTime % CycleLength, true);
        return tween;
    }

    /// <summary>
    /// Check if any marker exists for the approved MarkerType
    /// </summary>
    public bool HasMarkerOfType(MarkerType markerType)
    {
        // Linear scan over all markers.
        foreach (var marker in mapMarkers.Values)
        {
            if (marker != null && marker.MarkerType == markerType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Alpha that GetMarkerLevel gives nav-map markers on any floor other than the player's.
    /// </summary>
    [Header("Nav Mesh Floors")]
    [Tooltip("Прозрачность маркеров с другого этажа на карте из навмеша.")]
    [SerializeField, Range(0f, 1f)] private float _otherFloorMarkerAlpha = 0.35f;

    /// <summary>
    /// Clamps the raw zoom again on every read.
    /// </summary>
    public float ZoomLevel => Mathf.Clamp(_zoomLevel, _minZoom, _maxZoom);
    
    // Dictionary to track marker objects and their corresponding UI elements
    private readonly Dictionary<GameObject, MapMarker> mapMarkers = new Dictionary<GameObject, MapMarker>();
    
    // Snapshot/Cache vars for tracking updates
    private Vector3 lastPlayerPos;
    /// <summary>
    /// Updated both by LateUpdate's turn test and by RenderMap.
    /// </summary>
    private Vector3 lastPlayerForward;

    // Render textures
    // floorRT = all the geometry
    // doorRT  = just the doors
    // exploredRT = what we've revealed
    // outputRT = final composite
    RenderTexture floorRT, doorRT, exploredRT, outputRT;
    /// <summary>
    /// Created and released alongside the other four textures.
    /// </summary>
    RenderTexture silhouetteCutterRT;

    // Compute shader variables
    int kernel;
    /// <summary>
    /// Property IDs filled in InitializeShaderPropertyIDs.
    /// </summary>
    private int geometryTexID;
    private int doorMaskTexID;
    private int exploredTexID;
    private int outputTexID;
    private int silhouetteCutterTexID;
    private int playerPosID;
    private int playerRadID;
    private int mapBgColorID;
    private int geometryColorID;
    private int doorColorID;
    private int texWidthID;
    private int texHeightID;
    private int losStepsID;
    private int exploredFloorColorID;
    private int doorBlocksLosID;

    // Pool for recycling enemy markers, which are added and removed frequently.
    private readonly Stack<GameObject> _enemyMarkerPool = new Stack<GameObject>();

    /// <summary>
    /// Starts closed. The Construct subscription maps its value to exclusive wheel input.
    /// </summary>
    private readonly ReactiveProperty<bool> _isMapOpened = new ReactiveProperty<bool>(false);

    /// <summary>
    /// Field-injected. Update reads keys from it, and the mapper arbitrates mouse-wheel ownership.
    /// </summary>
    [Inject] private IInput _input;
    [Inject] private IGameInputMapper _inputMapper;
    /// <summary>
    /// Half a pulse cycle in seconds and the peak icon scale.
    /// </summary>
    public const float KeyCardPulseDuration = 0.6f;
    public const float KeyCardPulseScale = 1.3f;

    #region Save / Load

    /// <summary>
    /// Fire-and-forget; failures are logged inside SaveAsync.
    /// </summary>
    public void Save(string filename)
    {
        SaveTask(filename).Forget();
    }

    public UniTask SaveTask(string filename)
    {
        // Before the first initialization there is no mask to read, so nothing is saved.
        if (exploredRT == null)
        {
            Debug.LogWarning("Cannot save map texture: explored render texture is null");
            return UniTask.CompletedTask;
        }

        return SaveAsync(filename);
    }

    private async UniTask SaveAsync(string filename)
    {
        // Reads the explored mask back from the GPU into a native buffer and
        // hands the raw bytes to storage.
        int width = exploredRT.width;
        // The readback uses the explored texture's own size, which is textureResolution on each
        // side.
        int height = exploredRT.height;
        // Four bytes per RGBA32 pixel, so 1024 by 1024 needs 4,194,304 bytes. Persistent
        // allocation survives the frames the readback may take.
        var raw = new Unity.Collections.NativeArray<byte>(
            width * height * 4, Unity.Collections.Allocator.Persistent);
        try
        {
            // Turns the readback callback into something the method can await.
            var tcs = new UniTaskCompletionSource<UnityEngine.Rendering.AsyncGPUReadbackRequest>();
            // Passed by ref because the request fills this very buffer.
            UnityEngine.Rendering.AsyncGPUReadback.RequestIntoNativeArray(
                ref raw, exploredRT, 0, TextureFormat.RGBA32,
                req => tcs.TrySetResult(req));
            var request = await tcs.Task;

            // On a failed readback nothing is stored; the finally block still frees the buffer.
            if (request.hasError)
            {
                Debug.LogError("Error saving exploration mask: gpu readback failed");
                return;
            }

            UniTask saveTask;
            // The profiler marker covers only the synchronous start of the storage call, not the
            // await that follows.
            using (Saves.SaveProfilerMarkers.MinimapPixels.Auto())
                saveTask = _storageService.SaveMinimapRaw(filename, raw, width, height);
            await saveTask;
        }
        catch (Exception e)
        {
            Debug.LogError($"Error saving exploration mask: {e.Message}");
        }
        finally
        {
            // Freed on every path, including errors.
            if (raw.IsCreated) raw.Dispose();
        }
    }

    /// <summary>
    /// A null save or a missing texture leaves the current exploration untouched.
    /// </summary>
    public void Load(SavedGame savedGame)
    {
        if (savedGame == null)
        {
            Debug.LogWarning("[MapManager] Load: savedGame is null");
            return;
        }

        if (!_storageService.TryLoadMinimapTexture(savedGame, out var loaded))
        {
            Debug.LogWarning($"[MapManager] Load: minimap texture not found for save id={savedGame.Id}");
            return;
        }

        // A texture loaded earlier but not yet applied is destroyed before being replaced.
        if (_pendingExplorationData != null)
            UnityEngine.Object.Destroy(_pendingExplorationData);

        // Applied at once when the map is already initialized, else on the next InitializeMap.
        _pendingExplorationData = loaded;

        Debug.Log($"[MapManager] Exploration data loaded from save id={savedGame.Id}");
        // Applies at once if the textures exist; otherwise the next InitializeMap applies it.
        ApplyPendingExplorationData();
    }

    // Apply deferred exploration mask after InitializeMap cleared it.
    private void ApplyPendingExplorationData()
    {
        // Waits while the texture is missing, leaving the pending data for InitializeMap.
        if (_pendingExplorationData == null || exploredRT == null) return;

        // The blit copies, scaling if needed, into the explored mask's resolution.
        Graphics.Blit(_pendingExplorationData, exploredRT);
        Debug.Log("[MapManager] Exploration mask applied to exploredRT");

        // The loaded texture belongs to the manager once applied and is destroyed here.
        Destroy(_pendingExplorationData);
        _pendingExplorationData = null;
    }

    /// <summary>
    /// Holds a loaded explored mask until exploredRT exists.
    /// </summary>
    private Texture2D _pendingExplorationData;
    #endregion
}
