/*
 * Runs one playable skin in a lane-based runner. It moves a Rigidbody along rows of platforms,
 * shifts it between columns on a swipe or an arrow key, and reacts to platform hits with jumps,
 * falls, erasing, direction changes and death. FixedUpdate casts a ray toward the floor to follow
 * the current PlatformsRow, adding score as new rows are reached and passing them to the row's
 * collision handling. Update fades the death flash, finishes turns in progress, applies delayed
 * column moves and reads input. Reset must run before StartMoving, because it restores the alive
 * state, row, column, trails and animator. Awake is guarded by a flag, so Reset and
 * SwitchVisualMode can call it again without repeating the lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine;
using Evvatro;

/// <summary>
/// Each instance is both a skin entry (purchase and achievement IDs, rating, rarity, skins-view
/// transform tweaks) and the controlled runner; most [NonSerialized] fields are per-run state that
/// Reset or Awake rebuilds.
/// </summary>
public class Player : MonoBehaviour
{
    public bool IsHidden;

    //Skins
    public SkinPurchaseIDs PurchaseIds;
    public GamecenterIDs AchievementIds;
    public Vector3 SkinsViewRotation;
    public Vector3 SkinsViewVisualOffset = Vector3.zero;
    public float SkinsViewScale = 1.0f;
    public bool DisableMenuAnimation;
    public SkinRating Rating = SkinRating.Normal;
    public int SortingOrder = -1;
    public float FlightAnimationSpeed = 1.0f;

    /// <summary>
    /// Bit field read by GetCollectedCrystalsCount: each set bit among the lowest
    /// SkinsManager.CrystalsCountPerLevel bits counts as one collected crystal.
    /// </summary>
    [HideInInspector]
    public uint CollectedCrystalsPos;
    [HideInInspector]
    public uint CollectedCrystalsMax;
    [NonSerialized]
    public uint CollectedCrystalsBefore;

    // Level
    [NonSerialized]
    public Level level;
    /// <summary>
    /// Path handed to AssetsBundleLoader in LoadAssets; an empty string leaves that slot unused.
    /// </summary>
    [Space(10f)]
    public string LevelPath;

    // Info
    public string Label;
    public int ID;
    public SkinRarity Rarity;
    public bool IsUnlocked;
    public AudioClip[] MoveSounds;
    public AudioClip DeathSound;
    AudioSource audioSrc;

    // Trails and Animations
    [Space(10f)]
    public bool Immmortal;
    /// <summary>
    /// While true, barrier hits and erasing past the limit call BonusesController.OnShieldCrashed
    /// instead of Die; Reset copies DevShieldActivated into it.
    /// </summary>
    [NonSerialized]
    public bool ShieldActivated = true;
    [NonSerialized]
    public bool IsClone;

    // Colors and level
    [SerializeField]
    string ColorSchemasIndices;
    [NonSerialized]
    [Space(30f)]
    public Theme theme;
    public string ThemePath;
    [Space(10f)]
    public bool HasTurnAnimation;
    public bool HasFlightAnimation;
    public bool EnableDayLights;
    public EnvironmentType env;
    public ColorCorrectionType ColorCorrection;
    [Space(5f)]
    public Color CameraBackground = Color.black;
    /// <summary>
    /// Recomputed in Awake as env != Day, then read by SwitchVisualMode to decide whether the
    /// player light is on.
    /// </summary>
    [NonSerialized]
    public bool NightMode = true;
    public Color ColorCorrectionColor = Color.black;
    public WeatherEffect WeatherEffectPrefab;
    public bool DisableLightForLowSettings = false;
    public bool DisableParticleTrailAtStart = true;
    [Space(20f)]
    public int DropWeight = 1;
    [Space(20f)]
    bool isAlive;
    GameController gameController;
    [NonSerialized]
    public PlatformsRow currentRow;
    /// <summary>
    /// Set by ChangeDirection's _correctPos argument and by EndErasing. FixedUpdate then snaps back
    /// onto currentCol on the next new row whose rotation matches the player's, and Update holds
    /// delayed moves until it is cleared.
    /// </summary>
    bool correctPos;
    /// <summary>
    /// Index into currentRow.Platforms, reset to 1. In MoveToCol a value below 0 means moving to
    /// RightRow, and ColsCount or more means moving to LeftRow.
    /// </summary>
    protected int currentCol = 1;
    bool TiledMoving = true;
    /// <summary>
    /// PerformTiledMove aims at the next row's platform once the player is this far or more along
    /// the current row's local x.
    /// </summary>
    float TileMovingOffset = 1f;
    /// <summary>
    /// True from StopMoving until StartMoving; Update ignores input while it is set unless the
    /// player is flying.
    /// </summary>
    bool isNotMoving = true;
    /// <summary>
    /// Column asked for during a turn or teleport; -2 means none. Update applies it once correctPos
    /// is false.
    /// </summary>
    int delayedMove;
    BoxCollider boxCollider;
    [NonSerialized]
    public Rigidbody rg;

    public int CurrentCol
    {
        get
        {
            return currentCol;
        }
    }

    /// <summary>
    /// A falling player already counts as dead, although Die only runs 0.8 s later from
    /// FallFromRoad's timer.
    /// </summary>
    public bool IsDead
    {
        get
        {
            return isFalling || !isAlive;
        }
    }

    public float Odometer
    {
        get
        {
            return odometer;
        }
    }

    protected bool isFalling;
    /// <summary>
    /// Remaining chained jumps: Jumping uses one per flight, and StopFlying starts the next one
    /// while any are left.
    /// </summary>
    [HideInInspector]
    public int JumpsLeft;
    /// <summary>
    /// How many nextRow links Jumping follows to find the landing row.
    /// </summary>
    [HideInInspector]
    public int JumpLength;
    [NonSerialized]
    public int[] AllowedColorIndices;
    public Light playerLight;
    public Light playerLightSelfIllum;
    public ParticleSystem DeathParticleSystem;
    [NonSerialized]
    public ParticleSystem LavaParticleSystem;
    TrailRenderer[] trails;
    CustomTrail[] customTrails;
    ParticleSystem[] particleTrails;
    /// <summary>
    /// World direction of travel. StartMoving and ChangeDirection set velocity to it times Speed,
    /// while Accelerate and ChangeSpeed add acceleration. FixedUpdate only accepts a new row whose
    /// Direction equals it.
    /// </summary>
    [NonSerialized]
    public Vector3 MovingDirection;
    [NonSerialized]
    public WeatherEffect WeatherEffect;
    public ParticleSystem AnimationParcticleSys;
    Animator anim;
    /// <summary>
    /// While true, FixedUpdate adds the game's gravity, rotated into the player's frame and scaled
    /// by GravityMultiplier; StopMoving turns off the Rigidbody's own gravity.
    /// </summary>
    bool EmulateGravity;
    GameObject visual;
    /// <summary>
    /// Last object tagged "Platform" that the player touched; Update's lava effect and FallFromRoad
    /// read it.
    /// </summary>
    protected PlatformBase lastPlatform;
    float odometer;
    /// <summary>
    /// Signed column change of the last input; the death analytics report it as "left" when
    /// positive and "right" when negative.
    /// </summary>
    int lastSwipe;
    /// <summary>
    /// -1 means not erasing; from 0 upward it adds up the Erase amounts until
    /// PlatformEraser.MaxEraseValue is passed.
    /// </summary>
    protected float CurrentErasingValue;

    public Vector3 debug_Velocity;


    protected bool IsFlying;
    [HideInInspector]
    public float Speed = 6f;
    /// <summary>
    /// Layer mask for "Rows", so FixedUpdate's ray only hits row colliders.
    /// </summary>
    int rowsLayer;

    /// <summary>
    /// Set by Die when the light was on; Update then shrinks the light every frame until Reset
    /// restores it.
    /// </summary>
    bool isFadingFlash;
    float defaultLightIntensity;
    float defaultLightRange;
    /// <summary>
    /// Counts new rows; every fifth one adds a point in FixedUpdate.
    /// </summary>
    int toIncScore;

    bool prevImmortalState;

    float lastHitTimer;

    /// <summary>
    /// Looks up the child named "Visual" on first access when no object has been assigned.
    /// </summary>
    public GameObject Visual
    {
        get
        {
            if (!visual)
            {
                visual = transform.Find("Visual").gameObject;
            }
            return visual;
        }
        set
        {
            visual = value;
        }
    }

    /// <summary>
    /// Row ID where the current flight began; a flight only ends on a row whose ID is greater than
    /// this plus one.
    /// </summary>
    int flightStartRowID;
    PlatformsRow targetFlyingRow;
    /// <summary>
    /// Marker on the destination platform; its target points at this transform during a flight and
    /// is cleared when the flight ends, the column changes or the player dies.
    /// </summary>
    DistanceMarker currentDistanceMarker;

    /// <summary>
    /// Awake stores the collider's own center and size and makes a flying variant with y center 0.2
    /// and y size 0.8; StartFlying and StopFlying swap between the two.
    /// </summary>
    Vector3 defaultBoxColliderCenter;
    Vector3 flyingBoxColliderCenter;
    Vector3 defaultBoxColliderSize;
    Vector3 flyingBoxColliderSize;

    /// <summary>
    /// Animator parameter hashes, filled in Awake only when an Animator exists.
    /// </summary>
    int AnimationBoolMoving;
    int AnimationBoolFlying;
    int AnimationTriggerTurnLeft;
    int AnimationTriggerTurnRight;
    int AnimationStateIdle;


    /// <summary>
    /// Direction of FixedUpdate's row ray: down after Reset, then rotated with the player in
    /// ChangeDirection.
    /// </summary>
    Vector3 floorDirection;
    Vector2 currentMousePos;

    PlatformsRow changeRow = null;

    /// <summary>
    /// Where the lava effect sits before Update moves it, so ErasingEffectOff can put it back.
    /// </summary>
    Vector3 defaultLavaEffectLocalPos;

    [NonSerialized]
    public bool IsTeleporting;
    /// <summary>
    /// Falls back to the shared SfxController clips when the skin has no death or move sounds of
    /// its own.
    /// </summary>
    private void InitSounds()
    {
        if (DeathSound == null)
        {
            DeathSound = SfxController.Instance.DeathSound;
        }

        if (MoveSounds == null || MoveSounds.Length == 0)
        {
            MoveSounds = SfxController.Instance.PlayerMoveSounds;
        }
    }

    /// <summary>
    /// Checks each asset for both a Theme and a Level component, so either path may supply either
    /// one. A later path overrides an earlier one for the same component, and a found Level loads
    /// its own assets at once.
    /// </summary>
    public void LoadAssets()
    {
        string[] paths = new string[2];
        if (ThemePath.Length > 0)
        {
            paths[0] = ThemePath;
        }

        if (LevelPath.Length > 0)
        {
            paths[1] = LevelPath;
        }

        foreach (var path in paths)
        {
            var asset = AssetsBundleLoader.Instance.LoadLoadedAsset(path) as GameObject;
            if (asset)
            {
                var theme = asset.GetComponent(typeof(Theme)) as Theme;
                if (theme)
                {
                    this.theme = theme;
                }

                var level = asset.GetComponent(typeof(Level)) as Level;
                if (level)
                {
                    this.level = level;
                    level.LoadAssets();
                }
            }
        }
    }

    /// <summary>
    /// Drops the theme reference and asks GameController to clean resources. The level keeps its
    /// reference but unloads its assets.
    /// </summary>
    public void UnloadAssets()
    {
        if (theme)
        {
            theme = null;
            GameController.Instance.CleanResources();
        }

        if (level)
        {
            level.UnloadAssets();
        }
    }

    void FixedUpdate()
    {
        if (EmulateGravity)
        {
            rg.AddForce(transform.rotation * gameController.deafultGravity * GravityMultiplier, ForceMode.Acceleration);
        }

        RaycastHit hit;
        // The ray starts half a unit above the pivot in local space and reaches 5 units along
        // floorDirection.
        Vector3 origin = transform.TransformPoint(Vector3.up * 0.5f);
        if (Physics.Raycast(origin, floorDirection, out hit, 5, rowsLayer))
        {
            var pr = hit.collider.gameObject.GetComponent<PlatformsRow>();
            lastHitTimer = 0f;
            // The first hit with no current row takes that row without scoring or collision
            // handling.
            if (!currentRow)
            {
                currentRow = pr;
            }
            else 
            
            if (currentRow.ID != pr.ID && MovingDirection == pr.Direction)
            {
                // Reached only for a different row whose Direction equals MovingDirection, so rows
                // of a turn the player has not taken yet are ignored.
                if (gameController.playerClones.Count == 0) //do not disable platforms if clone(s) is in play, for better crash sync
                    pr.collide.enabled = false;

                // The new row and both of its neighbours get handleCollision, so side columns
                // react as the player passes them.
                currentRow = pr;
                currentRow.handleCollision(this.gameObject);
                if (currentRow.LeftRow)
                {
                    currentRow.LeftRow.handleCollision(this.gameObject);
                }

                if (currentRow.RightRow)
                {
                    currentRow.RightRow.handleCollision(this.gameObject);
                }
                // A pending correction snaps onto currentCol with no tiled move, but only on a row
                // aligned with the player and not during a teleport.
                if (correctPos && pr.transform.rotation == transform.rotation && !IsTeleporting)
                {
                    MoveToCol(currentCol, true, false, false);
                    correctPos = false;
                }

                // New rows 1 to 4 only count; the fifth adds one point and resets the counter.
                if (++toIncScore == 5)
                {
                    gameController.Score += 1;
                    toIncScore = 0;
                }
                gameController.PlayerRowsPassedCountByID = currentRow.ID;
            }
        }

        // Ray hits and StartMoving reset this timer. After more than 3 s without a hit while
        // moving, alive and mortal, the player is treated as off the level: an analytics event is
        // logged and Die starts.
        lastHitTimer += Time.fixedDeltaTime;
        if (!isNotMoving && isAlive && !Immmortal && lastHitTimer > 3)
        {
            Debug.LogError("off the level "+currentRow.ID);
            string evName = "OffTheLevel";

            Dictionary<string, string> evParams = new Dictionary<string, string>();
            evParams.Add(AnalyticsParams.LEVEL_NAME, gameController.Spawn.CurrentLevel ? gameController.Spawn.CurrentLevel.name : string.Empty);
            evParams.Add("LastCol", currentCol + "");
            evParams.Add("LastRowID", currentRow.ID + "");

            AnalyticsController.LogEvent(evName, evParams);
            StartCoroutine(Die());
        }
    }

    /// <summary>
    /// Set part-way through Awake, so later calls from Reset or SwitchVisualMode skip the lookups.
    /// </summary>
    bool _isAwake;
    void Awake()
    {
        if (_isAwake)
        {
            return;
        }

        audioSrc = GetComponent<AudioSource>();
        InitSounds();

        _isAwake = true;
        if (!DeathParticleSystem)
            DeathParticleSystem = GetComponentInChildren<ParticleSystem>();

        if (!TrailsContainer)
            TrailsContainer = transform.Find("Trails");

        // The container is switched on briefly because GetComponentsInChildren skips inactive
        // objects by default; the particle lookup passes includeInactive anyway. Afterwards the
        // container is hidden until Reset shows it.
        if (TrailsContainer)
        {
            TrailsContainer.gameObject.SetActive(true);
            if (trails == null)
                trails = GetComponentsInChildren<TrailRenderer>();

            if (customTrails == null)
                customTrails = GetComponentsInChildren<CustomTrail>();

            if ((particleTrails == null) && TrailsContainer)
                particleTrails = TrailsContainer.GetComponentsInChildren<ParticleSystem>(true);

            TrailsContainer.gameObject.SetActive(false);
        }

        if (!playerLight)
            playerLight = GetComponentInChildren<Light>();

        gameController = GameController.Instance;
        rg = GetComponent<Rigidbody>();
        // A skin without a label takes its object name with "Player" and "(Clone)" removed.
        if (Label == string.Empty)
        {
            Label = gameObject.name.Replace("Player", string.Empty).Replace("(Clone)", string.Empty);
        }
        gameObject.layer = LayerMask.NameToLayer("Players");

        boxCollider = GetComponent<BoxCollider>();
        if (boxCollider)
        {
            defaultBoxColliderCenter = boxCollider.center;
            defaultBoxColliderSize = boxCollider.size;

            // Only the y of center and size changes for flight; x and z keep the collider's own
            // values.
            flyingBoxColliderCenter = defaultBoxColliderCenter;
            flyingBoxColliderCenter.y = 0.2f;
            flyingBoxColliderSize = defaultBoxColliderSize;
            flyingBoxColliderSize.y = 0.8f;
        }

        rowsLayer = LayerMask.GetMask(new string[] { "Rows" });

        if (ColorSchemasIndices.Length > 0)
        {
            string[] strIndices = ColorSchemasIndices.Split(',');
            AllowedColorIndices = new int[strIndices.Length];
            for (int i = 0; i < strIndices.Length; i++)
            {
                int.TryParse(strIndices[i], out AllowedColorIndices[i]);
            }
        }
        NightMode = (env != EnvironmentType.Day);

        anim = GetComponent<Animator>();
        visual = transform.Find("Visual").gameObject;
        if (anim)
        {
            AnimationTriggerTurnLeft = Animator.StringToHash("TurnLeft");
            AnimationTriggerTurnRight = Animator.StringToHash("TurnRight");
            AnimationBoolMoving = Animator.StringToHash("Moving");
            AnimationBoolFlying = Animator.StringToHash("Flying");
            AnimationStateIdle = Animator.StringToHash("Idle");

            anim.SetFloat("FlyingSpeed", FlightAnimationSpeed);
        }

        // Adding 1 sets bit 0, the Default layer, so the player light lights Default as well as
        // Ground.
        lightCullingMask = LayerMask.GetMask(lightCullingLayers) + 1;

        if (!LavaParticleSystem)
        {
            Transform t = transform.Find("LavaEffect");
            if (t)
            {
                LavaParticleSystem = t.GetComponent<ParticleSystem>();
            }
        }

        // The lava effect stays hidden until Erase turns it on.
        if (LavaParticleSystem)
        {
            defaultLavaEffectLocalPos = LavaParticleSystem.transform.localPosition;
            LavaParticleSystem.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Local height above the row that the player returns to whenever it is snapped back onto a
    /// row.
    /// </summary>
    float initialYPos = 0.6f;

    [HideInInspector]
    public float GravityMultiplier = 1f;

    void Update()
    {
        if (isFadingFlash)
        {
            // Range drops by five times its saved value per second and intensity by its saved
            // value per second. Starting from Die's doubled range 2R and tripled intensity 3I,
            // range reaches zero after 0.4 s and intensity after 3 s.
            playerLight.range -= defaultLightRange * 5f * Time.deltaTime;
            playerLight.intensity -= defaultLightIntensity * 1f * Time.deltaTime;
        }

        // The rest of Update runs only while alive, not falling, and moving or flying. While the
        // tutorial is shown, pause and DisableControl do not block it.
        if (!isAlive || isFalling || (DisableControl && !UIController.Instance.IsTutorialShown) || (gameController.IsGamePaused && !UIController.Instance.IsTutorialShown) || (isNotMoving && !IsFlying))
        {
            return;
        }

        // Keeps the lava effect 0.205 above the last platform's height, measured in the player's
        // local space.
        if (CurrentErasingValue > 0 && LavaParticleSystem)
        {
            Vector3 localPos = transform.InverseTransformPoint(lastPlatform.transform.position);
            Vector3 erasingFX_Pos = LavaParticleSystem.transform.localPosition;
            LavaParticleSystem.transform.localPosition = new Vector3(erasingFX_Pos.x, localPos.y + 0.205f, erasingFX_Pos.z);
        }

        // A turn completes within 0.64 units of the turn platform, or once the distance starts to
        // grow again after passing it. The player is then placed on the platform at initialYPos in
        // its row's space before ChangeDirection runs.
        if (isChangingDir && !IsTeleporting)
        {
            float dist = (changeDirPlatform.transform.position - transform.position).magnitude;
            if (dist < 0.64f || dist > lastMagnitude)
            {
                Vector3 platformLocalPos = new Vector3(changeDirPlatform.transform.localPosition.x,
                    initialYPos, changeDirPlatform.transform.localPosition.z);
                rg.MovePosition(changeDirPlatform.parentRow.transform.TransformPoint(platformLocalPos));
                isChangingDir = false;
                ChangeDirection(changeDirPlatform.PlayerChangeRot, changeDirPlatform.PlayerChangeDir, true);

                changeDirPlatform = null;
                gameController.mainCamera.enabled = true;
            }
            lastMagnitude = dist;
        }

        // A stored move runs first and returns, so the same frame does not read new input as well.
        if (!correctPos && delayedMove > -2 && !IsTeleporting)
        {
            MoveToCol(delayedMove, true, true);
            delayedMove = -2;
            return;
        }

        handleInput();
    }

    float acceleration;
    bool isChangingDir;
    PlatformBase changeDirPlatform;
    [NonSerialized]
    public int DirChanged;
    int SkipDirsLeft;

    /// <summary>
    /// Reads at most one column step per frame. A left swipe or left key raises the column index
    /// and a right one lowers it; MoveToCol pairs higher indices with the TurnLeft trigger.
    /// Keyboard input is read only in the editor.
    /// </summary>
    void handleInput()
    {
        // Sentinel meaning no input this frame.
        int index = -777;
        bool r = Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D);
        bool l = Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A);

        if (DetectSwipe())
        {
            if (swipeLeft)
                index = currentCol + 1;
            else
                index = currentCol - 1;
        }
        else
            if (Application.isEditor)
        {
            if (r || l)
            {
                if (l)
                    index = currentCol + 1;
                else
                    index = currentCol - 1;
            }
        }

        if (index != -777)
        {
            lastSwipe = index - currentCol;

            // While a swipe tutorial is shown, only the direction it asks for is accepted; the
            // other returns without moving.
            if (UIController.Instance.IsTutorialShown)
            {
                if (
                    (PlatformTutorial.currentActiveTutorial == TutorialType.SwipeLeft
                    && !swipeLeft) ||
                    (PlatformTutorial.currentActiveTutorial == TutorialType.SwipeRight && swipeLeft)
                )
                {
                    return;
                }
            }

            // During a turn or teleport the request goes into delayedMove, and a later request
            // replaces an earlier one.
            if (!isChangingDir && !IsTeleporting)
            {
                if (UIController.Instance.IsTutorialShown)
                {
                    UIController.Instance.HideTutorial();
                }

                MoveToCol(index, false, true, true, false);
            }
            else
            {
                delayedMove = index;
            }
        }
    }

    /// <summary>
    /// Low quality forces per-vertex lighting. The light itself is only switched for skins flagged
    /// DisableLightForLowSettings, and only if SwitchVisualMode last left it enabled.
    /// </summary>
    public void ApplyVisualQualitySettings()
    {
        if (playerLight)
        {
            playerLight.renderMode = GameController.Instance.LowGraphicsQuality
                 ? LightRenderMode.ForceVertex
                 : LightRenderMode.ForcePixel;

            if (DisableLightForLowSettings && isPlayerLightEnabled)
            {
                playerLight.enabled = GameController.Instance.LowGraphicsQuality
                    ? false
                    : true;
            }
        }
    }

    /// <summary>
    /// Sets the player light for the current environment. With forceDay it also edits every
    /// material under the visual and hides children whose name contains "halo".
    /// </summary>
    public void SwitchVisualMode(bool forceDay = false, bool forceBlack = false)
    {
        // Makes sure the lookups exist even if this runs before Unity has called Awake.
        Awake();
        if (playerLight != null)
        {
            if (forceDay)
            {
                playerLight.enabled = false;
            }
            else
            {
                playerLight.enabled = NightMode || EnableDayLights;
            }
            isPlayerLightEnabled = playerLight.enabled;

            if (playerLightSelfIllum)
            {
                playerLightSelfIllum.enabled = playerLight.enabled;
            }

            ApplyVisualQualitySettings();

            playerLight.cullingMask = lightCullingMask;
        }

        if (forceDay)
        {
            // Renderer.materials returns instance copies, so the array is edited and then assigned
            // back.
            Renderer[] renderers = visual.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                r.enabled = false;
                Material[] materials = r.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (forceBlack)
                    {
                        materials[i] = GameController.Instance.LockedSkinMat;
                    }
                    else
                    if (materials[i].shader.name.Contains("Self-Illumin"))
                    {
                        // How far self-illuminated colors move toward black: Day 0, Moon 0.2,
                        // anything else 0.5. For example, white on Moon becomes (0.8, 0.8, 0.8).
                        float m;
                        if (env == EnvironmentType.Day)
                            m = 0f;
                        else if (env == EnvironmentType.Moon)
                            m = 0.2f;
                        else
                            m = 0.5f;
                        materials[i].color = Color.Lerp(materials[i].color, Color.black, m);
                    }
                    else
                        materials[i].DisableKeyword("_EMISSION");
                }
                r.materials = materials;
                r.enabled = true;
            }
            for (int i = 0; i < visual.transform.childCount; i++)
            {
                Transform t = visual.transform.GetChild(i);
                if (t.name.ToLower().Contains("halo"))
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Maps a vertical swipe onto the lateral move for the current row. Left-facing rows flip its
    /// sign, Up rows return 0 so a vertical swipe never passes SwipeLen, and other rows or no row
    /// keep it as is.
    /// </summary>
    float getYMoveCorrection() //Swipe Up/Down
    {
        if (!currentRow)
        {
            return 1f;
        }
        switch (currentRow.RowDirection)
        {
            case Directions.LeftHorizontal:
            case Directions.LeftVertical:
                return -1f;
            case Directions.UpForward:
            case Directions.UpLeft:
                return 0f;
            default:
                return 1f;
        }
    }

    Vector2 startSwipePos;
    bool isSwiping;
    bool hasSwiped;
    bool swipeLeft;

    /// <summary>
    /// Minimum drag as a fraction of the screen width or height.
    /// </summary>
    [NonSerialized]
    public float SwipeLen = 0.1f;

    /// <summary>
    /// Reports at most one swipe per press, since hasSwiped stays set until the button is released.
    /// The larger axis wins. Example: a drag from x=600 to x=450 on a 1000-px-wide screen gives
    /// diffx 0.15 &gt; 0.1, a positive value, so swipeLeft is true.
    /// </summary>
    private bool DetectSwipe()
    {
        if (Input.GetMouseButton(0))
        {
            if (!isSwiping)
            {
                isSwiping = true;
                startSwipePos = Input.mousePosition;
            }
            else if (!hasSwiped)
            {
                float diffx = (startSwipePos.x - Input.mousePosition.x) / Screen.width;
                float diffy = -(startSwipePos.y - Input.mousePosition.y) / Screen.height;

                float diffVal;
                if (Mathf.Abs(diffx) > Mathf.Abs(diffy))
                {
                    diffVal = diffx;
                }
                else
                {
                    diffVal = diffy * getYMoveCorrection();
                }

                if (Mathf.Abs(diffVal) > SwipeLen)
                {
                    swipeLeft = Mathf.Sign(diffVal) == 1f;
                    startSwipePos = Input.mousePosition;
                    hasSwiped = true;
                    return true;
                }
            }
        }
        else
        {
            isSwiping = false;
            hasSwiped = false;
        }

        return false;
    }

    /// <summary>
    /// A mouse click counts only in the lower 80% of the screen; the first touch that begins counts
    /// anywhere. Either one is stored in currentMousePos.
    /// </summary>
    private bool DetectMouseClick()
    {
        if (!Input.touchSupported && Input.GetMouseButtonDown(0))
        {
            currentMousePos = Input.mousePosition;
            return currentMousePos.y < Screen.height * 0.8f;
        }

        if (Input.touchCount > 0) //get touch position and determine area hit    
        {
            foreach (Touch t in Input.touches)
            {
                if (t.phase == TouchPhase.Began)
                {
                    currentMousePos = t.position;
                    return true;
                }
            }
        }

        return false;
    }

    void ErasingEffectOff()
    {
        if (LavaParticleSystem)
        {
            LavaParticleSystem.gameObject.SetActive(false);
            LavaParticleSystem.Stop();
            LavaParticleSystem.transform.localPosition = defaultLavaEffectLocalPos;
        }
    }

    void ErasingEffectOn()
    {
        if (LavaParticleSystem)
        {
            LavaParticleSystem.gameObject.SetActive(true);
            LavaParticleSystem.Play();
        }
    }

    /// <summary>
    /// Brings the player back to the start of a run and should be called before StartMoving.
    /// StopAllCoroutines cancels pending death timers, jumps and the timed immortality from
    /// RestoreGameState.
    /// </summary>
    public void Reset()
    {
        Awake();

        odometer = 0f;
        StopAllCoroutines();

        CurrentErasingValue = -1;
        JumpsLeft = 0;
        DirChanged = 0;
        IsTeleporting = false;

        EmulateGravity = false;

        Immmortal = gameController.skinsController.Immortal;
        TrailsContainer.gameObject.SetActive(true);
        ResetTrails();

        isChangingDir = false;
        ShieldActivated = DevShieldActivated;

        // defaultLightIntensity is only set once Die has flashed the light, so the light is only
        // restored after a death.
        if (defaultLightIntensity > 0)
        {
            playerLight.intensity = defaultLightIntensity;
            playerLight.range = defaultLightRange;
        }
        isFadingFlash = false;

        isAlive = true;
        isFalling = false;

        MovingDirection = Vector3.right;
        floorDirection = Vector3.down;
        // Starts on the first row under the spawn container when there is one; otherwise the
        // previous row stays.
        if (gameController.Spawn.Container.transform.childCount > 0)
        {
            currentRow = gameController.Spawn.Container.transform.GetChild(0).GetComponent<PlatformsRow>();
        }
        currentCol = 1;
        delayedMove = -2;
        correctPos = false;
        toIncScore = 0;

        visual.gameObject.SetActive(true);
        lastPlatform = null;
        boxCollider.isTrigger = true;

        isSwiping = false;
        // StopFlying restarts movement when a flight was in progress, so StopMoving must follow it
        // to zero the velocity again.
        StopFlying();

        StopMoving(true);
        ErasingEffectOff();

        if (DeathParticleSystem)
        {
            DeathParticleSystem.Clear();
        }

        // Particle trails only play at once for skins that do not disable them at start;
        // playOnAwake is switched off so activating the container later does not start them.
        if (particleTrails != null)
        {
            for (int i = 0; i < particleTrails.Length; i++)
            {
                if (!DisableParticleTrailAtStart)
                    particleTrails[i].Play();

                particleTrails[i].playOnAwake = false;
                particleTrails[i].Clear();
            }
        }

        if (anim != null)
        {
            anim.Play(AnimationStateIdle, 0, 0f);
            if (anim.isInitialized)
            {
                anim.SetBool(AnimationBoolMoving, false);
                anim.SetBool(AnimationBoolFlying, false);
                anim.ResetTrigger(AnimationTriggerTurnLeft);
                anim.ResetTrigger(AnimationTriggerTurnRight);
            }
        }
    }

    /// <summary>
    /// The body contains only yield break, so all of it runs at once inside StartCoroutine. Because
    /// isAlive is cleared first, a second call does nothing until Reset.
    /// </summary>
    public IEnumerator Die(bool ignoreImmortality = false)
    {
        if ((Immmortal) || (!isAlive))
        {
            yield break;
        }

        isAlive = false;

        if (anim != null)
        {
            anim.Play(AnimationStateIdle, 0, 0f);
        }

        if (IsFlying && currentDistanceMarker)
        {
            currentDistanceMarker.target = null;
            currentDistanceMarker = null;
        }

        visual.gameObject.SetActive(false);
        DeathParticleSystem.Play();

        // Stores the light's current values and then boosts them (intensity three times, range
        // twice), so Update can fade the flash and Reset can restore it.
        if (playerLight.enabled)
        {
            isFadingFlash = true;
            defaultLightIntensity = playerLight.intensity;
            defaultLightRange = playerLight.range;

            playerLight.intensity *= 3;
            playerLight.range *= 2f;
        }

        EmulateGravity = false;

        StopMoving();
        SfxController.StopSound(SfxController.Instance.AudioSrcAccelerator);

        SfxController.PlaySound(DeathSound, audioSrc, true);

        SfxController.Instance.StopMusic();

        StopAllCoroutines();
        gameController.PlayerDied(this);
        ErasingEffectOff();

        // Buckets progress in tens: progress 0.37 gives 37 and the range "31 - 40", while 40 falls
        // in "41 - 50".
        int progress = Mathf.RoundToInt(gameController.Progress * 100);
        string range = (progress / 10 * 10 + 1) + " - " + (progress / 10 * 10 + 10);
        AnalyticsController.LogEvent(AnalyticsEvents.PLAYER_DIED, new Dictionary<string, string> {
            {AnalyticsParams.LEVEL_NAME, gameController.Spawn.CurrentLevel ? gameController.Spawn.CurrentLevel.name : string.Empty},
            {AnalyticsParams.DIED_CAUSE, isFalling ? "Fell" : "Crashed"},
            {AnalyticsParams.DIED_COL, currentCol + ""},
            {AnalyticsParams.DIED_PERC, progress + ""},
            {AnalyticsParams.DIED_PERCRANGE, range + ""},
            {AnalyticsParams.CRYSTALS, gameController.coinsCollectCounterCnt + ""},
            {AnalyticsParams.DIED_LASTSWIPE, lastSwipe > 0 ? "left" : (lastSwipe < 0 ? "right" : string.Empty)},
            {"UsedShield", BonusesController.Instance.WasShieldUsed+"" },
            {"UsedSnail", BonusesController.Instance.WasSnailUsed+"" },
            {"ShieldCrashed", BonusesController.Instance.WasShieldCrashed+"" },
            {"IsDaily", DailyMissionController.Instance.IsPlayingDailyMission+"" }
        });

        BonusesController.Instance.OnDeath();
    }

    public virtual void StartMoving()
    {
        if (!isAlive)
        {
            return;
        }

        isNotMoving = false;
        rg.velocity = MovingDirection * Speed;
        EnableTrails();
        RunMovingAnim();

        if (WeatherEffect)
        {
            WeatherEffect.OnPlayerStartMoving();
        }

        lastHitTimer = 0;
    }

    public void RunMovingAnim()
    {
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }

        if (anim != null)
        {
            anim.SetBool(AnimationBoolMoving, true);
        }
    }

    /// <summary>
    /// Adds a to Speed for velocity without changing Speed and keeps a in acceleration, so
    /// ChangeSpeed preserves it. A positive a plays the accelerate sound, a negative one the
    /// decelerate sound, and zero stops that source.
    /// </summary>
    public void Accelerate(float a)
    {
        if (isFalling || IsFlying || !isAlive)
        {
            return;
        }

        acceleration = a;
        rg.velocity = MovingDirection * (Speed + a);

        if (a > 0)
            SfxController.PlaySound(SfxController.Instance.AccelSound, SfxController.Instance.AudioSrcAccelerator, false, true);
        else if (a < 0)
            SfxController.PlaySound(SfxController.Instance.DeaccSound, SfxController.Instance.AudioSrcAccelerator, false, true);
        else
        {
            SfxController.StopSound(SfxController.Instance.AudioSrcAccelerator);
        }
    }

    /// <summary>
    /// When idle or flying, only Speed is stored; StartMoving or ChangeDirection applies it later.
    /// </summary>
    public void ChangeSpeed(float newSpeed)
    {
        if (Speed == newSpeed || isFalling)
        {
            return;
        }
        Speed = newSpeed;
        if (!isNotMoving && !IsFlying)
        {
            rg.velocity = MovingDirection * (Speed + acceleration);
        }
    }

    /// <summary>
    /// LeaveTrailOn also keeps the Moving animator flag, which StartFlying and Reset rely on.
    /// </summary>
    public virtual void StopMoving(bool LeaveTrailOn = false)
    {
        rg.velocity = Vector3.zero;
        isNotMoving = true;
        rg.useGravity = false;
        if (!LeaveTrailOn)
        {
            DisableTrails();
        }
        if (anim != null && !LeaveTrailOn)
        {
            anim.SetBool(AnimationBoolMoving, false);
        }
    }

    public void ResetTrails()
    {
        if (customTrails != null)
            for (var i = 0; i < customTrails.Length; i++)
                customTrails[i].Reset();

        if (particleTrails != null)
        {
            for (var i = 0; i < particleTrails.Length; i++)
            {
                particleTrails[i].Stop();
                particleTrails[i].Clear();
            }
        }
    }

    public void EnableTrails()
    {
        if (trails != null)
        {
            for (var i = 0; i < trails.Length; i++)
            {
                trails[i].gameObject.SetActive(true);
            }
        }
        if (customTrails != null)
        {
            for (var i = 0; i < customTrails.Length; i++)
            {
                customTrails[i].gameObject.SetActive(true);
            }
        }
        if (particleTrails != null)
        {
            for (var i = 0; i < particleTrails.Length; i++)
            {
                particleTrails[i].gameObject.SetActive(true);
                particleTrails[i].Play();
            }
        }
    }

    /// <summary>
    /// With all set, hides the whole trail container; otherwise it deactivates each trail object
    /// and stops the particle trails without clearing them.
    /// </summary>
    public void DisableTrails(bool all = false)
    {
        if (all)
        {
            if (!TrailsContainer)
                TrailsContainer = transform.Find("Trails");

            if (TrailsContainer)
                TrailsContainer.gameObject.SetActive(false);

            return;
        }
        if (trails != null)
        {
            for (var i = 0; i < trails.Length; i++)
            {
                trails[i].gameObject.SetActive(false);
            }
        }
        if (customTrails != null)
        {
            for (var i = 0; i < customTrails.Length; i++)
            {
                customTrails[i].gameObject.SetActive(false);
            }
        }
        if (particleTrails != null)
        {
            for (var i = 0; i < particleTrails.Length; i++)
            {
                particleTrails[i].Stop();
            }
        }
    }

    /// <summary>
    /// Rejects a move past an edge with no neighbour row, and a move onto a platform that restricts
    /// the player. An index outside the row switches to the neighbour row and turns to its
    /// rotation. The player is then placed directly or with a tiled move, and a move sound plays if
    /// asked for and not flying.
    /// </summary>
    public void MoveToCol(int col, bool noTiledMove = false, bool playSound = false, bool doanim = true, bool usePlatformOnly = true)
    {
        changeRow = null;

        if (!currentRow || currentRow.Platforms == null)
        {
            Debug.LogError("NO CURRENT ROW");
            return;
        }
        if ((col < 0 && !currentRow.RightRow) || (col >= currentRow.ColsCount && !currentRow.LeftRow))
            return;

        if (col >= 0 && col < currentRow.ColsCount && currentRow.Platforms[col].RestictPlayerMove)
            return;

        if (doanim && HasTurnAnimation && anim != null && !IsFlying)
        {
            if (col > currentCol)
            {
                anim.SetTrigger(AnimationTriggerTurnLeft);
            }
            else if (col < currentCol)
            {
                anim.SetTrigger(AnimationTriggerTurnRight);
            }
        }

        // Below 0 goes to RightRow and ColsCount or above goes to LeftRow; for a 3-column row,
        // index 3 selects LeftRow.
        if (col < 0 && currentRow.RightRow)
            changeRow = currentRow.RightRow;
        else
            if (col >= currentRow.ColsCount && currentRow.LeftRow)
            changeRow = currentRow.LeftRow;

        if (changeRow)
        {
            // ChangeRowCol is read from the row being left, before currentRow is replaced; the
            // camera takes the new row's offset.
            col = currentRow.ChangeRowCol;
            ChangeDirection(changeRow.transform.rotation, changeRow.Direction);
            currentRow = changeRow;
            gameController.mainCamera.offset = changeRow.CameraOffset;

            // After a row switch the player is always placed directly, never with a tiled move.
            noTiledMove = true;
        }

        if (TiledMoving == false || noTiledMove)
        {
            PerformMove(col, usePlatformOnly);
        }
        else
        {
            PerformTiledMove(col, usePlatformOnly);
        }

        if (playSound && !IsFlying)
        {
            SfxController.PlaySound(MoveSounds, audioSrc, true);
        }
    }

    /// <summary>
    /// Keeps the player's progress along the row (local x) and sets the lateral local z from the
    /// platform and the height to initialYPos, all in currentRow's space. It then moves through the
    /// Rigidbody and records the new column.
    /// </summary>
    private void PerformMove(int col, bool usePlatformOnly, Transform platform = null)
    {
        if (platform == null && currentRow.Platforms[col] != null)
        {
            platform = currentRow.Platforms[col].transform;
        }

        if (!platform)
        {
            Debug.LogError("No platform");
            return;
        }

        Vector3 currentLocalPos = currentRow.transform.InverseTransformPoint(transform.position);
        var vect = new Vector3(currentLocalPos.x, initialYPos, platform.localPosition.z);

        // In flight the height is kept and the distance marker moves to the same column on the
        // target row.
        if (IsFlying)
        {
            vect.y = currentLocalPos.y;
            if (currentDistanceMarker)
            {
                currentDistanceMarker.target = null;
            }

            if (targetFlyingRow && targetFlyingRow.Platforms[col])
            {
                var plat = targetFlyingRow.Platforms[col];
                if (plat && plat.distanceMarker)
                {
                    currentDistanceMarker = plat.distanceMarker;
                    currentDistanceMarker.target = transform;
                }
            }
        }
        else if (!usePlatformOnly && (currentCol != col) && (currentRow.transform.rotation != transform.rotation))
        {
            // When the row is rotated relative to the player, for example mid-turn, z moves by the
            // column change times platformsDistance: going from column 0 to 2 with a distance of
            // 1.5 adds 3.
            vect.z = currentLocalPos.z + (col - currentCol) * gameController.Spawn.platformsDistance;
        }

        vect = currentRow.transform.TransformPoint(vect);

        rg.MovePosition(vect);
        currentCol = col;
    }

    /// <summary>
    /// Picks the platform to line up with. Once the player is TileMovingOffset or more along the
    /// row, it takes the next row's platform in that column, if there is one. This applies only
    /// with a next row, tiled moves allowed, no flight and matching rotation; otherwise PerformMove
    /// uses currentRow's platform.
    /// </summary>
    private void PerformTiledMove(int col, bool usePlatformOnly)
    {
        if (col < 0 || col >= currentRow.Platforms.Length)
        {
            Debug.LogError("inxdex " + col, currentRow);
        }
        Transform result = null;
        if (currentRow.nextRow != null && !currentRow.NoTiledMove && !IsFlying && (currentRow.transform.rotation == transform.rotation))
        {
            float dist = Mathf.Abs(currentRow.transform.InverseTransformPoint(transform.position).x);

            if (currentRow.Platforms[col] != null)
            {
                if (dist < TileMovingOffset || currentRow.nextRow == null || !currentRow.nextRow.Platforms[col])
                {
                    result = currentRow.Platforms[col].transform;
                }
                else
                {
                    result = currentRow.nextRow.Platforms[col].transform;
                }
            }
            else
            {
                Debug.LogError("No platform");
                return;
            }
        }

        PerformMove(col, usePlatformOnly, result);
    }

    /// <summary>
    /// StopFlying first ends any flight in progress. StopMoving then zeroes velocity, so the
    /// VelocityChange impulse becomes the whole launch velocity. The collider shrinks to its flying
    /// shape.
    /// </summary>
    public void StartFlying(Vector3 force, int rowID, PlatformsRow targetRow)
    {
        StopFlying();

        if (IsFlying || isFalling)
        {
            return;
        }

        flightStartRowID = rowID;

        EmulateGravity = true;
        IsFlying = true;
        StopMoving(true);
        targetFlyingRow = targetRow;

        //find distance marker
        var plat = targetFlyingRow.Platforms[currentCol];
        if (plat && plat.distanceMarker)
        {
            currentDistanceMarker = plat.distanceMarker;
            currentDistanceMarker.target = transform;
        }

        boxCollider.center = flyingBoxColliderCenter;
        boxCollider.size = flyingBoxColliderSize;

        rg.AddForce(force, ForceMode.VelocityChange);

        // Skins without a flight animation speed up their moving animation instead.
        if (anim != null)
        {
            if (HasFlightAnimation)
            {
                anim.SetBool(AnimationBoolFlying, true);
            }
            else
            {
                anim.SetFloat("MovingSpeed", FlightAnimationSpeed);
            }
        }

        SfxController.StopSound(SfxController.Instance.AudioSrcAccelerator);
    }

    /// <summary>
    /// fromDeathTrigger skips restarting movement, so FallFromRoad's fall keeps its velocity.
    /// Otherwise the player restarts at Speed and is put back at initialYPos on currentRow.
    /// Remaining JumpsLeft start the next jump.
    /// </summary>
    public void StopFlying(bool fromDeathTrigger = false)
    {
        if (!IsFlying || isFalling)
        {
            return;
        }

        boxCollider.center = defaultBoxColliderCenter;
        boxCollider.size = defaultBoxColliderSize;

        EmulateGravity = false;
        IsFlying = false;

        if (anim != null)
        {
            if (HasFlightAnimation)
            {
                anim.SetBool(AnimationBoolFlying, false);
            }
            else
            {
                anim.SetFloat("MovingSpeed", 1f);
            }
        }

        if (currentDistanceMarker)
        {
            currentDistanceMarker.target = null;
        }

        if (!fromDeathTrigger)
        {
            StopMoving(true);
            StartMoving();

            if (currentRow)
            {
                Vector3 v = currentRow.transform.InverseTransformPoint(transform.position);
                v.y = this.initialYPos;
                rg.MovePosition(currentRow.transform.TransformPoint(v));
            }
        }

        if (JumpsLeft > 0)
        {
            StartCoroutine(Jumping());
        }
    }

    /// <summary>
    /// Shared by OnCollisionEnter and OnTriggerEnter; does nothing while the game is over or
    /// paused.
    /// </summary>
    void handleCollision(GameObject coll)
    {
        if (gameController.IsGameOvered || gameController.IsGamePaused)
        {
            return;
        }

        var pb = coll.GetComponent<PlatformBase>();
        if (pb && !pb.IsRisen && !isFalling && gameController.Spawn.SkipToLevelDirection <= 0)
        {
            Debug.LogError("Platform was not risen" + pb.name, pb);
        }

        if (coll.tag == "Platform")
        {
            lastPlatform = coll.GetComponent<PlatformBase>();
            // Acceleration ends on any platform that is not an accelerator and whose row is
            // aligned with the current row.
            if (acceleration != 0 && !(lastPlatform is PlatformAccelerator)
                && lastPlatform.parentRow && lastPlatform.parentRow.transform.rotation == currentRow.transform.rotation)
            {
                Accelerate(0);
            }

            if (!(lastPlatform is PlatformEraser))
                EndErasing();

            // A flight ends on any platform more than one row past its start row, unless the
            // platform is empty; an empty one counts only if it is a falling floor that has not
            // begun to fall.
            if (!(lastPlatform is PlatformEmpty) || (lastPlatform is PlatformFallingFloor && !(lastPlatform as PlatformFallingFloor).IsFalling))
            {
                if (IsFlying && (lastPlatform.parentRow.ID > flightStartRowID + 1))
                {
                    StopFlying();
                }
            }

            if (lastPlatform.IsBarrier)
            {
                if (!ShieldActivated)
                {
                    StartCoroutine(Die()); 
                }
                else
                {
                    BonusesController.Instance.OnShieldCrashed();
                }
            }

            // Starts a turn only when the platform asks for a rotation different from the current
            // one. lastMagnitude starts at MaxValue so Update's first distance check cannot count
            // as passing the platform.
            if (lastPlatform.TriggerPlayerChangeDir)
            {
                if (lastPlatform.PlayerChangeRot != transform.rotation)
                {
                    isChangingDir = true;
                    changeDirPlatform = lastPlatform;
                    lastMagnitude = float.MaxValue;
                }
            }
        }
        else
        if (coll.tag == "DeathTrigger")
        {
            if (isFalling)
            {
                return;
            }

            var pe = coll.GetComponent<PlatformEmpty>();

            if (!pe)
                return;

            // Inactive holes, or any hole while immortal, only end a flight that has gone far
            // enough.
            if (Immmortal || !pe.IsActive)
            {
                if (IsFlying && (pe.parentRow.ID > flightStartRowID + 1))
                {
                    StopFlying();
                }
            }
            else
            {
                // An active hole drops the player if it ignores direction, or if its row faces the
                // same way as the player.
                if (pe.IsActive && (pe.DontCheckDirection || (pe.parentRow.Direction == MovingDirection && pe.parentRow.transform.rotation == transform.rotation)))
                {
                    FallFromRoad(pe, Vector3.down);
                }
            }
        }
    }

    /// <summary>
    /// fallInHole is true when the platform after this one is also empty. For a single gap,
    /// velocity is cut to 60% and a push of 200 is applied along the player's rotated dir; in a
    /// longer hole it is cut to 80% with a push of 100. Die follows 0.8 s later.
    /// </summary>
    void FallFromRoad(PlatformEmpty emptyPlatform, Vector3 dir)
    {
        bool fallInHole = emptyPlatform && emptyPlatform.NextPlatform && emptyPlatform.NextPlatform.GetComponent<PlatformEmpty>() != null;
        bool needToStopFlying = false;

        EndErasing();


        if (IsFlying && emptyPlatform && emptyPlatform.parentRow && emptyPlatform.parentRow.ID > flightStartRowID + 1)
        {
            StopFlying(true);
            needToStopFlying = true;
        }


        if (!needToStopFlying || !fallInHole) //no falling player during flying or if he stopped flying above the hole 
        {
            EmulateGravity = true;
            float f = 100f;
            if (!fallInHole)
            {
                rg.velocity *= 0.6f;
                f *= 2f;
            }
            else
            {
                rg.velocity *= 0.8f;
            }

            Vector3 force = transform.rotation * dir * f;
            rg.AddForce(force, ForceMode.Acceleration);

            // For a single gap, the next solid platform's Rigidbody is made non-kinematic so
            // physics moves it.
            if (!fallInHole && emptyPlatform && emptyPlatform.NextPlatform is Platform)
            {
                Collider nextCol = emptyPlatform.NextPlatform.GetComponent<Collider>();
                if (nextCol)
                {
                    Rigidbody nextRigidBody = nextCol.GetComponent<Rigidbody>();
                    if (nextRigidBody)
                    {
                        nextRigidBody.isKinematic = false;
                    }
                }
            }
            // Makes the last platform's collider a trigger so the player can pass through it.
            if (lastPlatform.PlatfromCollider)
                lastPlatform.PlatfromCollider.isTrigger = true;
        }

        // isFalling is set after the flight check, since StopFlying returns early while falling.
        boxCollider.isTrigger = emptyPlatform == null;
        isFalling = true;
        SfxController.StopSound(SfxController.Instance.AudioSrcAccelerator);

        if (anim != null && HasFlightAnimation)
        {
            anim.SetBool(AnimationBoolFlying, true);
        }

        StartCoroutine(Timer.Start(0.8f, false, () =>
        {
            StartCoroutine(Die()); return;
        }));
    }

    private void OnCollisionEnter(Collision coll)
    {
        handleCollision(coll.gameObject);
    }

    private void OnTriggerEnter(Collider coll)
    {
        handleCollision(coll.gameObject);
    }

    /// <summary>
    /// Sets rotation, and velocity at plain Speed without the acceleration. The floor ray is local
    /// -y, or local +y when the rotation's euler z and y are both exactly 90. The camera takes the
    /// offset of the first row, among currentRow and up to four after it, that already faces this
    /// way; otherwise it keeps its offset.
    /// </summary>
    public void ChangeDirection(Quaternion rot, Vector3 dir, bool _correctPos = false)
    {
        isChangingDir = false;
        correctPos = _correctPos;
        MovingDirection = dir;
        transform.rotation = rot;
        rg.velocity = MovingDirection * Speed;
        if (this.WeatherEffect != null)
        {
            this.WeatherEffect.OnPlayerChangedDirection();
        }
        int sgn = transform.rotation.eulerAngles.z == 90f && transform.rotation.eulerAngles.y == 90f
           ? -1
           : 1;
        floorDirection = transform.rotation * new Vector3(0, -sgn, 0);

        PlatformsRow row = currentRow;
        for (int i = 0; i < 4; i++)
        {
            if (row)
                if (row.Direction != dir || row.transform.rotation != rot)
                {
                    row = row.nextRow; //change cam on next rows
                    continue;
                }
            break;
        }

        if (row && row.Direction == dir && row.transform.rotation == rot)
        {
            gameController.mainCamera.enabled = true;
            gameController.mainCamera.offset = row.CameraOffset;
        }

        // Counts turns; RestoreGameState overwrites it with the state's index.
        DirChanged++;
    }

    /// <summary>
    /// Restores a recorded game state. MoveToCol runs on the current row before the transform and
    /// velocity are overwritten and the recorded row is looked up. The camera and direction are
    /// then reapplied, and platforms behind the player are raised. The player stays immortal for
    /// one second.
    /// </summary>
    public void RestoreGameState(GameStateRecord state)
    {
        Time.timeScale = 1f;

        if (gameController.Spawn.PauseEditorAfterRestore)
        {
            Debug.Break();
        }

        Debug.Log("Loading state # " + state.Index);

        Speed = state.PlayerSpeed;

        SfxController.Instance.MusicPlayer.time = state.MusicPlaytime;

        MoveToCol(state.PlayerColPos, false, false);

        transform.position = state.Position;
        transform.rotation = state.Rotation;
        rg.velocity = state.PlayerVelocity;

        DirChanged = state.Index;

        // A rowID of 0 or less keeps the current row.
        if (state.rowID > 0)
        {
            PlatformsRow[] rows = currentRow.transform.parent.GetComponentsInChildren<PlatformsRow>();
            foreach (PlatformsRow row in rows)
            {
                if (row.ID == state.rowID)
                {
                    currentRow = row;
                    break;
                }
            }
        }

        //restore camera
        gameController.mainCamera.enabled = true;
        // A zero recorded offset means using the row's own camera offset.
        if (state.camOffset != Vector3.zero)
        {
            gameController.mainCamera.offset = state.camOffset;
        }
        else
        {
            gameController.mainCamera.offset = currentRow.CameraOffset;
        }

        gameController.mainCamera.transform.position = transform.position + currentRow.CameraOffset;

        SkipDirsLeft = 0;

        isChangingDir = false;
        ChangeDirection(state.Rotation, state.Direction);

        //make the path like we already put all platforms in their position
        PlatformsRow row2 = currentRow;
        // Raises platforms on currentRow and up to nine rows before it, as if the player had
        // already passed them.
        for (int i = 0; i < 10; i++)
        {
            if (!row2)
                break;

            row2.StartRisePlatforms(0);
            row2 = row2.prevRow;
        }

        Immmortal = true;
        StartCoroutine(Timer.Start(1f, false, () =>
        {
            Immmortal = false; return;
        }));
    }

    /// <summary>
    /// A positive value makes the player immortal and runs time at 8x. Zero or less only stores the
    /// value; RestoreGameState sets it back to 0 and timeScale to 1.
    /// </summary>
    public int SkipDirections
    {
        get
        {
            return SkipDirsLeft;
        }
        set
        {
            SkipDirsLeft = value;
            if (SkipDirsLeft > 0)
            {
                Immmortal = true;
                Time.timeScale = 8f;
            }
        }
    }

    /// <summary>
    /// Counts set bits in the lowest CrystalsCountPerLevel bits. If that count were 4, a value of
    /// 11 (binary 1011) would give 3; higher bits are ignored.
    /// </summary>
    public uint GetCollectedCrystalsCount()
    {
        uint pos = CollectedCrystalsPos;
        uint cnt = 0;

        for (int i = 0; i < SkinsManager.CrystalsCountPerLevel; i++)
        {
            if (pos % 2 == 1)
                cnt++;

            pos = pos >> 1;
        }

        return cnt;
    }

    /// <summary>
    /// Aims at the platform in currentCol, JumpLength rows ahead, and rotates the force from
    /// PlatformJumpBonus into the player's frame. It waits one physics step and checks JumpsLeft
    /// again before launching, and skips the launch if already flying.
    /// </summary>
    public IEnumerator Jumping(PlatformsRow startRow = null)
    {
        if (JumpsLeft > 0)
        {
            PlatformsRow curRow = startRow ? startRow : currentRow;
            PlatformsRow targetRow = curRow;

            for (int i = 0; i < JumpLength; i++)
            {
                targetRow = targetRow.nextRow;
            }

            PlatformBase destPlatform = targetRow.Platforms[currentCol];

            Vector3 jumpForce = transform.rotation
                * PlatformJumpBonus.CalculateForce(transform.position, destPlatform.transform.position, GravityMultiplier);

            if (!IsFlying)
            {
                yield return new WaitForFixedUpdate();
                if (JumpsLeft > 0)
                {
                    StartFlying(jumpForce, curRow.ID, targetRow);
                    JumpsLeft--;
                }
            }
        }
    }

    /// <summary>
    /// Each call sinks the player by amount along its floor direction, with the same sign rule as
    /// ChangeDirection. The first call starts the lava effect.
    /// </summary>
    public void Erase(float amount)
    {
        if (!isAlive || isFalling || IsFlying)
        {
            return;
        }

        if (CurrentErasingValue < 0)
        {
            CurrentErasingValue = 0;
            ErasingEffectOn();
        }

        CurrentErasingValue += amount;
        // Once past the limit the total stays past it, so with a shield every later call reaches
        // OnShieldCrashed until EndErasing resets the value.
        if (CurrentErasingValue > PlatformEraser.MaxEraseValue)
        {
            if (!ShieldActivated)
            {
                StartCoroutine(Die());
            }
            else
            {
                BonusesController.Instance.OnShieldCrashed();
            }
            return;
        }

        int sgn = transform.rotation.eulerAngles.z == 90f && transform.rotation.eulerAngles.y == 90f
            ? -1
            : 1;
        rg.MovePosition((transform.position) - (transform.rotation * new Vector3(0.0f, sgn * amount, 0.0f)));
    }

    /// <summary>
    /// Puts the player back at initialYPos and sets correctPos, so FixedUpdate snaps onto the
    /// column again on the next aligned row.
    /// </summary>
    public void EndErasing()
    {
        if (CurrentErasingValue < 0)
            return;

        CurrentErasingValue = -1;
        ErasingEffectOff();
        correctPos = true;
        Vector3 v = currentRow.transform.InverseTransformPoint(transform.position);
        v.y = this.initialYPos;
        rg.MovePosition(currentRow.transform.TransformPoint(v));
    }

    public void AnimationParticlePlay()
    {
        if (AnimationParcticleSys)
        {
            AnimationParcticleSys.Play();
        }
    }

    bool wasVisualenabled;
    bool wasTrailsenabled;
    bool prevPlayerLightState;
    bool prevPlayerLightSelfState;
    bool prevLavaPSState;

    /// <summary>
    /// Records the active state of each visual part, then turns off the visual, trails, lights,
    /// effects, collider, animator and this component, so Update and FixedUpdate stop. Show reads
    /// the recorded flags, so Hide should come first.
    /// </summary>
    public void Hide()
    {
        wasVisualenabled = Visual.gameObject.activeInHierarchy;
        Visual.gameObject.SetActive(false);

        wasTrailsenabled = TrailsContainer.gameObject.activeInHierarchy;
        TrailsContainer.gameObject.SetActive(false);

        if (playerLight)
        {
            prevPlayerLightState = playerLight.gameObject.activeInHierarchy;
            playerLight.gameObject.SetActive(false);
        }

        if (playerLightSelfIllum)
        {
            prevPlayerLightSelfState = playerLightSelfIllum.gameObject.activeInHierarchy;
            playerLightSelfIllum.gameObject.SetActive(false);
        }

        DeathParticleSystem.gameObject.SetActive(false);

        if (LavaParticleSystem)
        {
            prevLavaPSState = LavaParticleSystem.gameObject.activeInHierarchy;
            LavaParticleSystem.gameObject.SetActive(false);
        }

        boxCollider.enabled = false;

        if (anim != null)
            anim.enabled = false;

        this.enabled = false;
    }

    public void Show()
    {
        Visual.gameObject.SetActive(wasVisualenabled);
        TrailsContainer.gameObject.SetActive(wasTrailsenabled);

        if (playerLight)
            playerLight.gameObject.SetActive(prevPlayerLightState);

        if (playerLightSelfIllum)
            playerLightSelfIllum.gameObject.SetActive(prevPlayerLightSelfState);

        // The death particle object is turned back on whatever its state was before Hide.
        DeathParticleSystem.gameObject.SetActive(true);

        if (LavaParticleSystem)
        {
            LavaParticleSystem.gameObject.SetActive(prevLavaPSState);
        }

        boxCollider.enabled = true;

        if (anim != null)
            anim.enabled = true;
        this.enabled = true;
    }

    /// <summary>
    /// Static, so it is shared by every Player; Reset copies it into ShieldActivated.
    /// </summary>
    public static bool DevShieldActivated;

    public Transform TrailsContainer;
    string[] lightCullingLayers = new string[] { "Ground" };
    private int lightCullingMask;

    [NonSerialized]
    public bool DisableControl;
    /// <summary>
    /// Last light state set by SwitchVisualMode; ApplyVisualQualitySettings only toggles the light
    /// when this is true.
    /// </summary>
    bool isPlayerLightEnabled;

    /// <summary>
    /// Previous frame's distance to the turn platform, used by Update to detect passing it.
    /// </summary>
    float lastMagnitude;
}
