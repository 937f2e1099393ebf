/*
 * Plans each turn of a track of platform rows, then applies it. SetNewDirection picks the next
 * heading and rotation, at random or forced, from the current published ones. It stores the result
 * in the underscore fields. GenerateSecondSide can optionally add a side from that staged heading.
 * GetNewDirection then advances the spawn position, spawns the player trigger, camera trigger and
 * lamp, and copies the staged fields into the public ones. Init must run first, because it
 * allocates the array getRandomIndex reads. Each turn runs SetNewDirection, then optionally
 * GenerateSecondSide, then GetNewDirection.
 */
using UnityEngine;

public class DirectionChanger : MonoBehaviour {
    /// <summary>
    /// Init assigns this to directionChangeDistance when a level is loaded. It also serves as a
    /// marker, so a distance already at this value is not saved over the real one.
    /// </summary>
    public const int MaxDirChangeDist = 1000000;
	public Spawner spawner;
	public GameObject lampPrefab;
	public GameObject triggerPrefab;
	public GameObject cameraTriggerPrefab;
	public int directionChangeDistance;
	public float MinCamDist = 35;
	public float MaxCamDist = 40;
	/// <summary>
	/// Compared against Randomizer.value in SetNewDirection to decide whether the branches that
	/// need side-row assignment can be picked at all.
	/// </summary>
	public float DangerChangeChance = 1;

	/// <summary>
	/// The public non-serialized fields hold the applied direction. Their underscore twins hold the
	/// staged one. Only Init and GetNewDirection write the public copies.
	/// </summary>
	[System.NonSerialized] public Vector3 Direction;
	[System.NonSerialized] public Vector3 DirRotationEuler;
	[System.NonSerialized] public Quaternion DirRotation;
	[System.NonSerialized] public GameObject lastSpawnedLamp;
	[System.NonSerialized] public AssignSideRowsType SideRowsAssignType;
	[System.NonSerialized] public int SideRowsAssignCount;
	[System.NonSerialized] public int SideRowsAssignLeft;
	[System.NonSerialized] public bool SideRowsAssignSideLeft;
	[System.NonSerialized] public Vector3 CameraOffset;
	[System.NonSerialized] public bool IsLeft;
    [System.NonSerialized] public bool HasSecondSide;
    [System.NonSerialized] public Quaternion SecondSideRotation;
    [System.NonSerialized] public Vector3 SecondSideOffset;
    [System.NonSerialized] public bool SecondSideLeft;
    /// <summary>
    /// SetNewDirection sets this, and GetNewDirection and Init clear it. While it is set, an
    /// unforced SetNewDirection call returns without re-rolling the staged turn.
    /// </summary>
    [System.NonSerialized] public bool IsNewDirAvailable;

    /// <summary>
    /// Reads the staged type, which stays set after GetNewDirection until the next SetNewDirection
    /// call resets it to None.
    /// </summary>
    public bool IsNextDirDangerous { get { return _SideRowsAssignType != AssignSideRowsType.None; } }
    public bool IsNextDirIncline { get { return inclineTrigger; } }
    /// <summary>
    /// Holds the inclineTrigger value from before the latest SetNewDirection call, which moves it
    /// here before clearing inclineTrigger.
    /// </summary>
    public bool IsCurDirIncline { get { return isCurDirIncline; } }

    /// <summary>
    /// Shifts the x of backSide and the z of backBackSide in SetNewDirection. With 0, backSide.x is
    /// -(ColsInARow - 1) * frontDist.
    /// </summary>
    public int DangerOffset;
    /// <summary>
    /// GenerateSecondSide adds a side when Randomizer.value is below this.
    /// </summary>
    public float SecondSideProb;

    private Vector3 _CameraOffset;
    private bool _SideRowsAssignSideLeft;
    private int _SideRowsAssignCount;
    private int _SideRowsAssignLeft;
    private AssignSideRowsType _SideRowsAssignType;
    private Quaternion _DirRotation;
    private Vector3 _DirRotationEuler;
    private Vector3 _Direction;
    /// <summary>
    /// The next four fields are staged offsets. SetNewDirection computes the first three and
    /// GetNewDirection consumes them. triggerRotation is written by
    /// SpawnPlayerChangeDirectionTrigger and read by SpawnCameraTrigger, so the player trigger must
    /// be spawned first.
    /// </summary>
    private Vector3 posOffset;
    private Vector3 triggerOffset;
    private Vector3 cameraTriggerOffset;
    private Vector3 triggerRotation;
    private bool noTriggers;
    private bool inclineTrigger;
    private bool disableCameraFollow;
    private bool enableLamps;
    private bool isCurDirIncline;
    private bool _IsLeft;
    private bool _HasSecondSide;
    private Quaternion _SecondSideRotation;
    private Vector3 _SecondSideOffset;
    private bool _SecondSideLeft;
    /// <summary>
    /// Holds the last index picked for each decision case, one slot per case (slots 0 to 7 are
    /// used). -1 means no pick yet.
    /// </summary>
    private int[] lastRandomed;
    private GameObject curLampPrefab;
    /// <summary>
    /// Keeps the configured distance while a level forces MaxDirChangeDist, so Init can restore it
    /// later.
    /// </summary>
    private int savedDirChangeDistance;
    /// <summary>
    /// Init clears this when a level is loaded and sets it otherwise. GenerateSecondSide checks it.
    /// </summary>
    private bool CanSpawnSecondSide;

	public void Init()
	{
        IsNewDirAvailable = false;
		// Chained assignments reset the staged and published copies together, so no stale staged
		// value leaks into the first turn.
		_SideRowsAssignType = SideRowsAssignType = AssignSideRowsType.None;
		_SideRowsAssignCount = SideRowsAssignCount = 0;
		_Direction = Direction = Vector3.right;
		_DirRotationEuler = DirRotationEuler = Vector3.zero;
		_DirRotation = DirRotation = Quaternion.identity;
		_HasSecondSide = HasSecondSide = false;
		_SecondSideRotation = SecondSideRotation = Quaternion.identity;
		// Every run starts heading along +x with identity rotation. Both the current and the
		// pending direction are Forward.
		CurrentDirection = nextDirection = Directions.Forward;

		// The array is allocated once and reused across Init calls. Filling it with -1 means the
		// first pick in each slot can never count as a repeat.
		if(lastRandomed == null)
		{
			lastRandomed = new int[10];
		}
		for(int i = 0; i < lastRandomed.Length; i++)
		{
			lastRandomed[i] = -1;
		}

		// Lamps are on only in night mode. A theme can turn them off and can supply its own lamp
		// prefab in place of lampPrefab.
		enableLamps = EnvironmentController.NightMode;
		Theme theme = GameController.Instance.envController.theme;
		if(theme)
		{
			if(theme.Lamp)
			{
				curLampPrefab = theme.Lamp;
			}
			else
			{
				curLampPrefab = lampPrefab;
			}
			if(theme.DisableLamp)
			{
				enableLamps = false;
			}
		}
		else
		{
			curLampPrefab = lampPrefab;
		}
		
		isCurDirIncline = false;
        // With a level loaded, turns are pushed out to MaxDirChangeDist and second sides are
        // disabled. For example, a distance of 50 is saved, then set to 1000000, and a later Init
        // without a level restores 50. The check on the next line keeps a repeated Init from
        // saving 1000000.
        if (GameController.Instance.Spawn.CurrentLevel)
        {
            if (directionChangeDistance != MaxDirChangeDist)
            {
                savedDirChangeDistance = directionChangeDistance;
            }
            directionChangeDistance = MaxDirChangeDist;
            CanSpawnSecondSide = false;
        }
        else
        {
            // Restores only a positive saved value, so a distance never changed by a level keeps
            // its inspector value.
            if (savedDirChangeDistance > 0)
            {
                directionChangeDistance = savedDirChangeDistance;
            }
            CanSpawnSecondSide = true;
        }
	}

	/// <summary>
	/// Returns a value from Randomizer.Range(0, max) that differs from the previous pick in the
	/// given slot, by bumping a repeat up by one and wrapping at max. With max 4, a previous 3 and
	/// a roll of 3, it returns 0. With max 1 a repeat of 0 wraps straight back to 0, so that case
	/// always repeats.
	/// </summary>
	int getRandomIndex(int max, int prevValueIndex)
	{
		int i = Randomizer.Range(0, max);
		if(i == lastRandomed[prevValueIndex])
		{
			i++;
			if(i >= max)
			{
				i = 0;
			}
		}
		lastRandomed[prevValueIndex] = i;
		
		return i;
	}

	/// <summary>
	/// GetNewDirection calls this before publishing. At that point DirRotation is still the old
	/// rotation and _DirRotation and _Direction are the new ones.
	/// </summary>
	private void SpawnPlayerChangeDirectionTrigger(Vector3 pos, Vector3 rot, bool incline)
	{
		triggerRotation = DirRotationEuler;
        if (incline)
        {
            // An incline spawns no player trigger and leaves LastSpawnedPlayerTrigger as it was.
            // Only the camera trigger's rotation is set, to halfway between the old and new
            // rotation.
            triggerRotation = Quaternion.Lerp(DirRotation, _DirRotation, 0.5f).eulerAngles;
        }
        else
        {
            // The trigger is placed with the old rotation but carries the new heading and the
            // rotation passed in as rot.
            PlayerTrigger trigger = ObjectsPool.Spawn(triggerPrefab, pos, DirRotation).GetComponent<PlayerTrigger>();
            // Depth scales with the row width; for example, 3 columns gives 5.1.
            trigger.transform.localScale = new Vector3(0.6f, 1, spawner.ColsInARow * 1.7f);
            trigger.Direction = _Direction;
            trigger.Rotation = Quaternion.Euler(rot);
            trigger.DontChangeDirInLastCol = false;
            LastSpawnedPlayerTrigger = trigger;
        }
	}

	/// <summary>
	/// Set to null when GetNewDirection skips triggers for a turn.
	/// </summary>
	public PlayerTrigger LastSpawnedPlayerTrigger;

	private void SpawnCameraTrigger(Vector3 pos, Vector3 offset, bool disableFollow = true)
	{
		// Uses the triggerRotation left by the preceding SpawnPlayerChangeDirectionTrigger call,
		// either the old rotation or the midway one for inclines.
		CameraTrigger trigger = ObjectsPool.Spawn(cameraTriggerPrefab, pos, Quaternion.Euler(triggerRotation)).GetComponent<CameraTrigger>();
		// Depth is 1.5 per column, so 3 columns gives 4.5.
		trigger.transform.localScale = new Vector3(0.3f, 1.3f, spawner.ColsInARow * 1.5f);

        trigger.offset = offset;
		trigger.DisableFollow = disableFollow;
	}
	
	/// <summary>
	/// Returns without spawning when lamps are disabled or no lamp prefab is set. lastSpawnedLamp
	/// then keeps its previous object.
	/// </summary>
	private void SpawnLamp(Vector3 pos)
	{
		if(!enableLamps)
		{
			return;
		}
		if(!curLampPrefab)
		{
			return;
		}
		lastSpawnedLamp = ObjectsPool.Spawn(curLampPrefab, pos);
	}

	/// <summary>
	/// Looks up a fixed camera offset for each of the eight staged heading and rotation pairs that
	/// SetNewDirection can produce. Any other pair logs an error and returns Vector3.one. The
	/// caller only keeps the direction of this vector: (-16, 21, -20) has length about 33.1 and is
	/// rescaled to somewhere between MinCamDist and MaxCamDist.
	/// </summary>
	private Vector3 GetCameraOffset()
	{
		if(_Direction == Vector3.right)
		{
			if(_DirRotationEuler == new Vector3(0, 0, 0))
			{
				return new Vector3(-16, 21, -20);
			}
			if(_DirRotationEuler == new Vector3(-90, 0, 0))
			{
				return new Vector3(-15, 20, -20);
			}
		}
		if(_Direction == Vector3.back)
		{
			if(_DirRotationEuler == new Vector3(-90, 90, 0))
			{
				return new Vector3(-15, 18, -20);
			}
			if(_DirRotationEuler == new Vector3(0, 90, 0))
			{
				return new Vector3(-15, 17, -20);
			}
		}
		if(_Direction == Vector3.forward)
		{
			if(_DirRotationEuler == new Vector3(0, -90, 0))
			{
				return new Vector3(-25, 25, -20);
			}
			if(_DirRotationEuler == new Vector3(90, -90, 0))
			{
                return new Vector3(-25, 25, -20);
			}
		}
		if(_Direction == Vector3.up)
		{
			if(_DirRotationEuler == new Vector3(0, -90, 90))
			{
				return new Vector3(-20, 26, -20);
			}
			if(_DirRotationEuler == new Vector3(0, 0, 90))
			{
				return new Vector3(-19.5f, 26, -20);
			}
		}
		Debug.LogError("no camera offset found " + _Direction + " " + _DirRotationEuler);
        return Vector3.one;
	}


    /// <summary>
    /// Applies the turn staged by SetNewDirection. pos is moved by the rotated posOffset, and the
    /// triggers sit at pos plus triggerOffset. Calling it without a new SetNewDirection reapplies
    /// the same offsets.
    /// </summary>
    public void GetNewDirection(ref Vector3 pos)
    {
		pos += posOffset;
		Vector3 triggerPos = pos + triggerOffset;
        if (!noTriggers)
        {
            // Must run before the publish below, because the trigger reads the old DirRotation
            // next to the new _Direction.
            SpawnPlayerChangeDirectionTrigger(triggerPos, _DirRotationEuler, inclineTrigger);
        }
        else
        {
			LastSpawnedPlayerTrigger = null;
        }
		// Publishing here makes the staged turn current for the next SetNewDirection call, which
		// branches on these public fields.
		Direction = _Direction;
		DirRotation = _DirRotation;
		DirRotationEuler = _DirRotationEuler;
		SideRowsAssignCount = _SideRowsAssignCount;
		SideRowsAssignLeft = _SideRowsAssignLeft;
		SideRowsAssignSideLeft = _SideRowsAssignSideLeft;
		SideRowsAssignType = _SideRowsAssignType;
		CameraOffset = _CameraOffset;

		// Runs after publishing, so the camera trigger receives the new CameraOffset.
		if(!noTriggers)
		{
			SpawnCameraTrigger(triggerPos + cameraTriggerOffset, CameraOffset, disableCameraFollow);
		}
		
		// The lamp offset is a fixed world-space vector, not rotated with the track.
		SpawnLamp(pos + new Vector3(10, -11, 10));


        // Clearing the flag lets the next unforced SetNewDirection stage a fresh turn.
        IsNewDirAvailable = false;
        HasSecondSide = _HasSecondSide;
        SecondSideRotation = _SecondSideRotation;
        SecondSideOffset = _SecondSideOffset;
        SecondSideLeft = _SecondSideLeft;
        IsLeft = _IsLeft;

        CurrentDirection = nextDirection;
    }

    /// <summary>
    /// Chooses the next turn from the published Direction and DirRotationEuler and writes only
    /// staged fields. A non-None forceDir re-stages even if a turn is already pending, and picks
    /// that branch by name instead of by index.
    /// </summary>
    public void SetNewDirection(int ColsInARow, Directions forceDir = Directions.None)
    {
        if (IsNewDirAvailable && forceDir == Directions.None)
        {
            return;
        }

        IsNewDirAvailable = true;

		// Side-row assignment is cleared up front. Only the branches that need side-row assignment
		// set it again, and the count is filled in after the case blocks.
		_SideRowsAssignType = AssignSideRowsType.None;
		_SideRowsAssignCount = _SideRowsAssignLeft = 0;
		_SideRowsAssignSideLeft = false;

        int i;
        float pw = spawner.platformWidth;
        float ph = spawner.platformHeight;
        float pg = spawner.platformsGap;
        // frontDist is the pitch between platforms and cols is the half-width in columns. With 3
        // columns, cols is 1 and posOffset is (2 * frontDist, 0, frontDist).
        float frontDist = pw + pg;
        float cols = (ColsInARow - 1) / 2f;
        posOffset = new Vector3(frontDist * (cols + 1), 0, frontDist * cols);
        // Names ending in v are mirrored copies: z negated for posOffsetv, backSidev and
        // backBackSidev, and y negated for sidev.
        Vector3 posOffsetv = posOffset;
        posOffsetv.z = -posOffsetv.z;
        // side steps half of (pw + ph + pg) forward and down. sidev steps the same distance
        // forward and up.
        Vector3 side = new Vector3((pw + ph + pg) / 2f, -((pw + ph + pg) / 2f), 0);
        Vector3 sidev = side;
        sidev.y = -sidev.y;

		float diag = ph / 2 + pg;
        Vector3 backSide = new Vector3(-(ColsInARow - (1 - DangerOffset)) * frontDist, (-frontDist) * (cols + 1) + diag, frontDist * (cols + 1) - diag);
        Vector3 backSidev = backSide;
        backSidev.z = -backSidev.z;
        Vector3 backBackSide = new Vector3(ph * 2, (-frontDist) * (cols + 1) + diag, frontDist * (cols + DangerOffset));
        Vector3 backBackSidev = backBackSide;
        backBackSidev.z = -backBackSidev.z;

		// Default trigger placement. Branches that turn onto a side swap in upRightTriggerOffset
		// or upLeftTriggerOffset.
		triggerOffset = new Vector3(-frontDist * (cols + 0.35f) + 0.3f, ph + 0.6f, 0);
		Vector3 upRightTriggerOffset = new Vector3(-ph / 2 - 0.12f, ph, 0);
		Vector3 upLeftTriggerOffset = new Vector3(-pw + 0.12f, ph * 2 + 0.2f, 0);

		Vector3 trigRot = Vector3.zero;
        cameraTriggerOffset = Vector3.zero;
        
        Quaternion q;
		
		// The previous incline flag becomes the current one before the defaults for this turn are
		// set.
		isCurDirIncline = inclineTrigger;
		inclineTrigger = false;
		disableCameraFollow = false;
		noTriggers = false;
		_IsLeft = false;

		// Side-row assignment branches are possible only with fewer than 4 columns, both in the
		// spawner and in the argument. Without addDanger each case rolls over fewer indices, which
		// drops its highest-numbered branches.
		bool addDanger = (Randomizer.value < DangerChangeChance && spawner.ColsInARow < 4 && ColsInARow < 4);
		nextDirection = Directions.None;
		// Each block tests the published Direction, which the branches never change, so at most
		// one block runs per call even though they are plain ifs.
		if (Direction == Vector3.right)
		{
			if (DirRotationEuler == new Vector3(-90, 0, 0))
			{
				// Slot 0. With addDanger the roll is over 4 branches, otherwise over 2 (UpLeft and
				// RightVertical).
				i = getRandomIndex(4 - (addDanger ? 0 : 2), 0);
			    // For this rotation, back directions being disabled always leads to the UpLeft
			    // branch.
			    if (DisableBackDirections)
			    {
			        i = 0;
			    }
                // The roll above has already updated lastRandomed. Setting -1 matches no index, so
                // only the forceDir tests can pick a branch. If forceDir names no branch of this
                // case, nothing runs: nextDirection stays None and trigRot stays zero.
                if (forceDir != Directions.None) i = -1;
				if (i == 0 || forceDir == Directions.UpLeft)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, -90, 90);
					inclineTrigger = true;
					disableCameraFollow = false;
					_IsLeft = true;
					nextDirection = Directions.UpLeft;
				}
				else if (i == 1 || forceDir == Directions.RightVertical)
				{
					_Direction = Vector3.back;
					trigRot = new Vector3(-90, 90, 0);
					posOffset = side; triggerOffset = upRightTriggerOffset;
					disableCameraFollow = false;
					nextDirection = Directions.RightVertical;
				}
				else if (i == 2 || forceDir == Directions.RightHorizontal)
				{
					// Branches that set noTriggers move the track without player or camera
					// triggers and mark the next rows for side assignment instead.
					_Direction = Vector3.back;
					trigRot = new Vector3(0, 90, 0);
					posOffset = backBackSidev;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.OnlyFirst;
					_SideRowsAssignSideLeft = false;
					nextDirection = Directions.RightHorizontal;
				}
				else if (i == 3 || forceDir == Directions.ForwardHorizontal)
				{
					_Direction = Vector3.right;
					trigRot = new Vector3(0, 0, 0);
					posOffset = backSidev;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.N;
					_SideRowsAssignSideLeft = false;
					nextDirection = Directions.ForwardHorizontal;
				}
			}
			else 
			{
				// Slot 1. The roll is over 5 branches with addDanger, otherwise over 3.
				i = getRandomIndex(5 - (addDanger ? 0 : 2), 1);
                // Only index 2 (RightHorizontal) is re-rolled between 0 and 1. Indices 3 and 4 are
                // left alone.
                if (DisableBackDirections && i == 2)
                {
                    i = Randomizer.Range(0,2);
                }
                if (forceDir != Directions.None) i = -1;
                // Runs after the forceDir test, so in benchmark mode this case always takes
                // UpForward, even when a direction is forced.
                if (spawner.Generator.BecnchmarkMode)
                {
                    i = 0;
                }
				if (i == 0 || forceDir == Directions.UpForward)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, 0, 90);
					posOffset = side; triggerOffset = upRightTriggerOffset;
					cameraTriggerOffset = new Vector3(-4.8f, 0, 0);
					disableCameraFollow = false;
					nextDirection = Directions.UpForward;
				}
				else if (i == 1 || forceDir == Directions.LeftHorizontal)
				{
					_Direction = Vector3.forward;
					trigRot = new Vector3(0, -90, 0);
					cameraTriggerOffset = new Vector3(-4.8f, 0, 0);
					// Incline branches keep the default posOffset and triggerOffset. The player
					// trigger is skipped, and the camera trigger gets the midway rotation.
					inclineTrigger = true;
					disableCameraFollow = true;
					_IsLeft = true;
					nextDirection = Directions.LeftHorizontal;
				}
				else if (i == 2 || forceDir == Directions.RightHorizontal)
				{
					_Direction = Vector3.back;
					trigRot = new Vector3(0, 90, 0);
					posOffset = posOffsetv;
					inclineTrigger = true;
					disableCameraFollow = false;
					nextDirection = Directions.RightHorizontal;
				}
				else if (i == 3 || forceDir == Directions.ForwardVertical)
				{
					_Direction = Vector3.right;
					trigRot = new Vector3(-90, 0, 0);
					posOffset = backSide;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.N;
					_SideRowsAssignSideLeft = true;
					nextDirection = Directions.ForwardVertical;
				}
				else if (i == 4 || forceDir == Directions.UpLeft)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, -90, 90);
					posOffset = backBackSide;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.OnlyFirst;
					_SideRowsAssignSideLeft = true;
					nextDirection = Directions.UpLeft;
				}
			}
		}
		if (Direction == Vector3.back)
		{
			if (DirRotationEuler == new Vector3(0, 90, 0))
			{
				// Slot 6. Without addDanger the roll covers only index 0, so the turn is always
				// ForwardHorizontal.
				i = getRandomIndex(3 - (addDanger ? 0 : 2), 6);
                if (forceDir != Directions.None) i = -1;
                if (i == 0 || forceDir == Directions.ForwardHorizontal)
				{
					_Direction = Vector3.right;
					trigRot = new Vector3(0, 0, 0);
					inclineTrigger = true;
					disableCameraFollow = false;
					_IsLeft = true;
					nextDirection = Directions.ForwardHorizontal;
				}
				else if (i == 1 || forceDir == Directions.RightVertical)
				{
					_Direction = Vector3.back;
					trigRot = new Vector3(-90, 90, 0);
					posOffset = backSide;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.N;
					_SideRowsAssignSideLeft = true;
					nextDirection = Directions.RightVertical;
				}
				else if (i == 2 || forceDir == Directions.UpForward)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, 0, 90);
					posOffset = backBackSide;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.OnlyFirst;
					_SideRowsAssignSideLeft = true;
					nextDirection = Directions.UpForward;
				}
			}
			if (DirRotationEuler == new Vector3(-90, 90, 0))
			{
				// Slot 2. Here only one branch is removed without addDanger, leaving UpForward and
				// ForwardVertical.
				i = getRandomIndex(3 - (addDanger ? 0 : 1), 2);
                if (forceDir != Directions.None) i = -1;
                if (i == 0 || forceDir == Directions.UpForward)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, 0, 90);
					cameraTriggerOffset = new Vector3(0, 0, 0.8f);
					inclineTrigger = true;
					disableCameraFollow = false;
					_IsLeft = true;
					nextDirection = Directions.UpForward;
				}
				else if (i == 1 || forceDir == Directions.ForwardVertical)
				{
					_Direction = Vector3.right;
					trigRot = new Vector3(-90, 0, 0);
					posOffset = sidev; triggerOffset = upLeftTriggerOffset;
					disableCameraFollow = false;
					nextDirection = Directions.ForwardVertical;
				}
				else if (i == 2 || forceDir == Directions.RightHorizontal)
				{
					_Direction = Vector3.back;
					trigRot = new Vector3(0, 90, 0);
					posOffset = backSidev;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.N;
					_SideRowsAssignSideLeft = false;
					nextDirection = Directions.RightHorizontal;
				}
			}
		}
		if(Direction == Vector3.forward)
		{
			if(DirRotationEuler == new Vector3(0, -90, 0))
			{
				i = getRandomIndex(4 - (addDanger ? 0 : 2), 3);
                if (forceDir != Directions.None) i = -1;
                if (i == 0 || forceDir == Directions.UpLeft)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, -90, 90);
					posOffset = side; triggerOffset = upRightTriggerOffset;
					inclineTrigger = false;
					disableCameraFollow = false;
					nextDirection = Directions.UpLeft;
				}
				else if (i == 1 || forceDir == Directions.ForwardHorizontal)
				{
					_Direction = Vector3.right;
					trigRot = new Vector3(0, 0, 0);
					posOffset = posOffsetv;
					inclineTrigger = true;
					disableCameraFollow = false;
					nextDirection = Directions.ForwardHorizontal;
				}
				else if (i == 2  || forceDir == Directions.LeftVertical)
				{
					_Direction = Vector3.forward;
					trigRot = new Vector3(90, -90, 0);
					posOffset = backSidev;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.N;
					_SideRowsAssignSideLeft = false;
                    nextDirection = Directions.LeftVertical;
				}
				else if (i == 3 || forceDir == Directions.UpForward)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, 0, 90);
					posOffset = backBackSidev;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.OnlyFirst;
					_SideRowsAssignSideLeft = false;
					nextDirection = Directions.UpForward;
				}
			}
			if(DirRotationEuler == new Vector3(90, -90, 0))
			{
				// Slot 7. Without addDanger only UpForward remains.
				i = getRandomIndex(2 - (addDanger ? 0 : 1), 7);
                if (forceDir != Directions.None) i = -1;
                if (i == 0 || forceDir == Directions.UpForward)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, 0, 90);
					posOffset = posOffsetv;
					cameraTriggerOffset = new Vector3(0, 0, -0.8f);
					inclineTrigger = true;
					disableCameraFollow = false;
					nextDirection = Directions.UpForward;
				}
				else if (i == 1 || forceDir == Directions.LeftHorizontal)
				{
					_Direction = Vector3.forward;
					trigRot = new Vector3(0, -90, 0);
                    posOffset = backSide;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.N;
					_SideRowsAssignSideLeft = true;
					nextDirection = Directions.LeftHorizontal;
				}
			}
		}
		if(Direction == Vector3.up)
		{
			if(DirRotationEuler == new Vector3(0, 0, 90))
			{
				// Slot 4. Unlike the case above, the benchmark override runs before the forceDir
				// test, so a forced direction still wins here.
				i = getRandomIndex(4 - (addDanger ? 0 : 2), 4);
				if(spawner.Generator.BecnchmarkMode)
				{
					i = 0;
				}
                // Re-rolls index 2, which can only come up when addDanger allowed 4 branches.
                if (DisableBackDirections && i == 2)
                {
                    i = Randomizer.Range(0, 2);
                }

                if (forceDir != Directions.None) i = -1;
				if (i == 0 || forceDir == Directions.ForwardHorizontal)
				{
					_Direction = Vector3.right;
					trigRot = new Vector3(0, 0, 0);
					posOffset = sidev; triggerOffset = upLeftTriggerOffset;
					cameraTriggerOffset = new Vector3(0, -3, 0);
					inclineTrigger = false;
					disableCameraFollow = true;
					nextDirection = Directions.ForwardHorizontal;
				}
				else if (i == 1 || forceDir == Directions.LeftVertical)
				{
					_Direction = Vector3.forward;
					trigRot = new Vector3(90, -90, 0);
					cameraTriggerOffset = new Vector3(0, -3, 0);
					inclineTrigger = true;
					disableCameraFollow = true;
					_IsLeft = true;
					nextDirection = Directions.LeftVertical;
				}
				else if (i == 2 || forceDir == Directions.RightVertical)
				{
					_Direction = Vector3.back;
					trigRot = new Vector3(-90, 90, 0);
					posOffset = posOffsetv;
					cameraTriggerOffset = new Vector3(0, -3, 0);
					inclineTrigger = true;
					disableCameraFollow = true;
					nextDirection = Directions.RightVertical;
				}
				else if (i == 3 || forceDir == Directions.UpLeft)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, -90, 90);
					posOffset = backSide;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.N;
					_SideRowsAssignSideLeft = true;
					nextDirection = Directions.UpLeft;
				}
				else if (i == 4 || forceDir == Directions.RightVertical)
				{
                    Debug.LogWarning("DISABLED");
					_Direction = Vector3.right;
					trigRot = new Vector3(-90, 0, 0);
					posOffset = backBackSidev;
					posOffset.y = -posOffset.y;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.OnlyFirst;
					_SideRowsAssignSideLeft = false;
					nextDirection = Directions.RightVertical;
				}
			}
			if(DirRotationEuler == new Vector3(0, -90, 90))
			{
				// Slot 5.
				i = getRandomIndex(4 - (addDanger ? 0 : 2), 5);
                if (forceDir != Directions.None) i = -1;
                if (i == 0 || forceDir == Directions.LeftHorizontal)
				{
					_Direction = Vector3.forward;
					trigRot = new Vector3(0, -90, 0);
					posOffset = sidev; triggerOffset = upLeftTriggerOffset;
					cameraTriggerOffset = new Vector3(0, -3, 0);
					disableCameraFollow = true;
					nextDirection = Directions.LeftHorizontal;
				}
				else if (i == 1 || forceDir == Directions.ForwardVertical)
				{
					_Direction = Vector3.right;
					trigRot = new Vector3(-90, 0, 0);
					posOffset = posOffsetv;
					inclineTrigger = true;
					disableCameraFollow = false;
					nextDirection = Directions.ForwardVertical;
				}
				else if (i == 2 || forceDir == Directions.UpForward)
				{
					_Direction = Vector3.up;
					trigRot = new Vector3(0, 0, 90);
					posOffset = backSidev;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.N;
					_SideRowsAssignSideLeft = false;
					nextDirection = Directions.UpForward;
				}
				else if (i == 3 || forceDir == Directions.RightVertical)
				{
					_Direction = Vector3.back;
					trigRot = new Vector3(-90, 90, 0);
					posOffset = backBackSidev;
					noTriggers = true;
					_SideRowsAssignType = AssignSideRowsType.OnlyFirst;
					_SideRowsAssignSideLeft = false;
					nextDirection = Directions.RightVertical;
				}
			}
		}
		// Side-row assignment covers every column of the new row. Count and remaining both start
		// at ColsInARow, for example 3 each with 3 columns.
		if (_SideRowsAssignType != AssignSideRowsType.None)
		{
			_SideRowsAssignCount = _SideRowsAssignLeft = ColsInARow;
		}

		q = Quaternion.Euler(trigRot);

		// The offsets were built in the new heading's local frame and are rotated into world space
		// here. GetNewDirection adds them unrotated.
		posOffset = q * posOffset;
		triggerOffset = q * triggerOffset;
		_DirRotationEuler = trigRot;
		_DirRotation = Quaternion.Euler(trigRot);
		// Randomizes the camera distance per turn while keeping the direction from the lookup
		// table.
		_CameraOffset = GetCameraOffset().normalized * Randomizer.Range(MinCamDist, MaxCamDist);
	}

    /// <summary>
    /// Advanced to nextDirection by GetNewDirection. Init resets it to Forward.
    /// </summary>
    public Directions CurrentDirection;
    private Directions nextDirection;

    public bool DisableBackDirections;

    /// <summary>
    /// Uses the staged _Direction and _DirRotationEuler, so it belongs between SetNewDirection and
    /// GetNewDirection, which publishes its fields. Only _HasSecondSide is reset on each call. The
    /// offset, rotation and side keep their last values when no side is made.
    /// </summary>
    public void GenerateSecondSide(int colsInARow)
    {
        _HasSecondSide = false;
        if (CanSpawnSecondSide && colsInARow > 2)
        {
            if (_Direction != Vector3.up)
            {
                 if (Randomizer.value < SecondSideProb)
                {
                    _HasSecondSide = true;
                    Vector3 trigRot = Vector3.zero;
                    float pw = spawner.platformWidth;
                    float ph = spawner.platformHeight;
                    float pg = spawner.platformsGap;
                    float frontDist = pw + pg;
                    float cols = (colsInARow - 1) / 2f;
                    float diag = ph / 2 + pg;
                    // Same shape as backSide in SetNewDirection, but with x fixed at 0, so
                    // DangerOffset plays no part. This offset is not rotated here.
                    Vector3 backSide = new Vector3(0, (-frontDist) * (cols + 1) + diag, frontDist * (cols + 1) - diag);
                    Vector3 backSidev = backSide;
                    backSidev.z = -backSidev.z;
                    
                    if (_Direction == Vector3.right)
                    {
                        // Each branch picks the other rotation of the same heading. The side flag
                        // is true when the unmirrored backSide is kept and false when it is
                        // swapped for backSidev.
                        if (_DirRotationEuler == new Vector3(0, 0, 0))
                        {
                            trigRot = new Vector3(-90, 0, 0);
                            _SecondSideLeft = true;
                        }
                        else if (_DirRotationEuler == new Vector3(-90, 0, 0))
                        {
                            trigRot = new Vector3(0, 0, 0);
                            backSide = backSidev;
                            _SecondSideLeft = false;
                        }
                    }
                    if (_Direction == Vector3.back)
                    {
                        if (_DirRotationEuler == new Vector3(-90, 90, 0))
                        {
                            trigRot = new Vector3(0, 90, 0);
                            backSide = backSidev;
                            _SecondSideLeft = false;
                        }
                        else if (_DirRotationEuler == new Vector3(0, 90, 0))
                        {
                            trigRot = new Vector3(-90, 90, 0);
                            _SecondSideLeft = true;
                        }
                    }
                    if (_Direction == Vector3.forward)
                    {
                        if (_DirRotationEuler == new Vector3(0, -90, 0))
                        {
                            backSide = backSidev;
                            trigRot = new Vector3(90, -90, 0);
                            _SecondSideLeft = false;
                        }
                        else if (_DirRotationEuler == new Vector3(90, -90, 0))
                        {
                            trigRot = new Vector3(0, -90, 0);
                            _SecondSideLeft = true;
                        }
                    }
                    _SecondSideOffset = backSide;
                    _SecondSideRotation = Quaternion.Euler(trigRot);
                }
            }
        }
    }

    /// <summary>
    /// Pure lookup that is true only for six from-to pairs. The pairs go both ways: ForwardVertical
    /// and RightVertical, UpForward and ForwardHorizontal, and UpLeft and LeftHorizontal. Every
    /// other combination, including None, returns false.
    /// </summary>
    public static bool IsIncline(Directions from, Directions to)
    {
        switch (from)
        {
            case Directions.ForwardHorizontal:
                if (to == Directions.UpForward) return true;
                break;
            case Directions.ForwardVertical:
                if (to == Directions.RightVertical) return true;
                break;
            case Directions.LeftHorizontal:
                if (to == Directions.UpLeft) return true;
                break;
           case Directions.RightVertical:
                if (to == Directions.ForwardVertical) return true;
                break;
            case Directions.UpForward:
                if (to == Directions.ForwardHorizontal) return true;
                break;
            case Directions.UpLeft:
                if (to == Directions.LeftHorizontal) return true;
                break;
        }
        return false;
    }
}
