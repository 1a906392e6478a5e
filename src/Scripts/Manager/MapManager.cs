using UnityEngine;
using System.Collections.Generic;
using GameEnum;

// The map of a run, built from code: sections of ground (children of this transform) laid ahead of the runner,
// their obstacles and pickups under "Object Manager" and their coins under "Coin Manager", recycled behind the camera.
public class MapManager : Singleton<MapManager> {
	public delegate void WorldChangedEvent(GameWorld prevWorld, GameWorld nextWorld);
	public static event WorldChangedEvent OnWorldChanged;

	#region Const
	// Track: lanes at x = -4, 0, 4, ground top at y = 0
	const float LANE_X = 4f;
	const float TRACK_WIDTH = 14f;
	const float GROUND_DEPTH = 1f;
	const float ROW_LENGTH = 30f;
	const float START_Z = -20f;

	// Laying and recycling
	const float LAY_AHEAD = 240f;
	const float RECYCLE_BEHIND = 20f;
	const float SAFE_START = 140f;		// laid distance without obstacles (to z 120)
	const float TUTORIAL_END = 620f;	// the tutorial course ends at z 600
	const float PICKUP_OFFSET_Z = 11f;	// after the coins of a row

	// Coins
	const int COIN_COUNT = 6;
	const float COIN_STEP = 3f;
	const float COIN_Y = 1f;

	// Charging buffaloes, per physics step
	const float YAK_RUN_SPEED = 0.3f;
	const float YAK_RUN_RANGE = 80f;

	// Revive
	const float REVIVE_CLEAR_BEHIND = 10f;
	const float REVIVE_CLEAR_AHEAD = 60f;

	// Side scenery: banks along both edges of the track, toed in half a degree: a runner swiping past the outer lane meets
	// one at 90.5 degrees and bumps back (RunnerController's side hit); ShowScenery hides them
	const float SCENERY_WIDTH = 4f;
	const float SCENERY_TOE_IN = 0.5f;
	const float SCENERY_X = TRACK_WIDTH * 0.5f + SCENERY_WIDTH * 0.5f;

	// Tutorial course (GameManager.DoTutorial): rows of 4 units from z 120, blocks of 30 rows
	const float TUTORIAL_START = 120f;
	const float TUTORIAL_ROW = 4f;
	const int TUTORIAL_BLOCK = 30;

	// Tako jump: platforms a bounce apart (1.7 up, 0.1 down a step: about 15) within the camera's z +/- 8
	const float TAKO_JUMP_X = -30f;
	const int TAKO_JUMP_PLATFORMS = 10;
	const float TAKO_JUMP_STEP_Y = 12f;
	const float TAKO_JUMP_OFFSET_Z = 5f;

	// Yak ride: sections of one row, a fence to jump in each but the first, YakRideEnd in the last
	const int YAK_RIDE_SECTIONS = 10;
	const float FENCE_HEIGHT = 1.5f;

	// Super Tako flight: coins from the lift-off on, Super Tako chips in the dragon's lane; no obstacles from the lift-off
	// to past the landing, the stop and the second's run before input comes back
	const float FLY_COIN_START = 12f;
	const float FLY_LANDING_CLEAR = 60f;
	const float FLY_COIN_STEP = 6f;
	static readonly float[] FLY_CHIPS_Z = { 24f, 48f, 72f };

	// Flappy: columns kept ahead of the rider
	const int FLAP_COLUMNS = 6;
	const float FLAP_WIDTH = 4f;
	const float FLAP_DEPTH = 2f;

	// Valentine: the cupid stretch, then the next world
	const float CUPID_LENGTH = 800f;
	const float CUPID_HEART_START = 30f;
	const float CUPID_HEART_STEP = 12f;
	const float CUPID_HEART_Y = 5f;		// the flying runner's middle

	// Candy melt: speed lost a step while the fire breath burns Candy ground
	const float CANDY_MELT = 0.002f;
	#endregion

	#region Sections
	// Section kinds by difficulty (SetMapLimit bounds them: 12 / 20 / 29), rows 30 apart, lanes left to right:
	// . free, c coins, B bush, R root, W wall, T tree, b branch of the tree beside, Y charging buffalo
	static readonly string[] SECTIONS = {
		"B.c", "cB.", ".cB", "R.c", "cR.", ".cR", "Wc.", "c.W", ".Wc", "Tc.", ".cT", "BcB",
		"RRR", "BBB", "W.W|.W.", "bT.|..c", ".Tb|c..", "Y.c", "cY.", ".cY",
		"bTb", "TbW", "WbT", "RWR|W.W", "YcY", "BRB|bTb", "WRW", "Y.W|.TB", "BBB|RRR|bTb"
	};
	static readonly string[] PLAIN = { "...", "..." };
	static readonly string[] OBSTACLES = { "Bush", "Root", "Wall", "Tree", "YakRun", "Gate", "Fence" };
	static readonly string[] POWER_UPS = { "Magnet", "CoinX2", "Barrier", "DoubleJump" };
	static readonly string[] MINI_GAMES = { "PhoneBooth", "YakRide", "TakoJump", "Flap", "JJD" };

	// The tutorial course: z of a row, its lanes (G a gate to slide under)
	static readonly float[] TUTORIAL_Z = { 128f, 182f, 224f, 280f, 316f, 356f, 396f, 436f, 476f, 530f, 580f };
	static readonly string[] TUTORIAL_ROWS = { "RRR", "RRR", "RRR", ".WW", "W.W", "WW.", "GGG", "GGG", "GGG", "B.B", "BB." };

	static string[][] rows;
	static MapGraph graph;		// which kind may follow which

	class Section {
		public int kind;
		public float length;
		public Transform ground;
		public BoxCollider groundBox;
		public WorldObject groundWorld;
		public Transform group;
		public GameObject scenery;
		public BoxCollider[] sceneryBoxes;
		public readonly List<GameObject> items = new List<GameObject>();
	}
	#endregion

	#region Field
	static int mapLimit = 12;
	static float yakRunSpeed = YAK_RUN_SPEED;
	static bool coinsReady;

	Transform mapTransform;
	Transform objectManager;
	Transform coinManager;

	readonly LinkedList<Section> sections = new LinkedList<Section>();
	readonly Stack<Section> freeSections = new Stack<Section>();
	readonly Dictionary<string, Stack<GameObject>> pools = new Dictionary<string, Stack<GameObject>>();
	readonly List<GameObject> buffaloes = new List<GameObject>();
	readonly List<int> options = new List<int>();

	GameWorld world = GameWorld.Normal;
	GameWorld nextWorld = GameWorld.Normal;
	bool worldChanged;
	Section worldStart;
	bool allowRecycle = true;

	float laid;
	int lastKind = -1;
	float nextPowerUp, nextEgg, nextChest, nextDiamond, nextMiniGame;
	bool bunnyBand;

	// Mini-game and special maps
	bool tutorial;
	float tutorialFrom;
	bool sceneryShown = true;
	Transform takoJumpGroup;
	readonly List<Transform> takoJumpPlatforms = new List<Transform>();
	readonly List<GameObject> takoJumpItems = new List<GameObject>();
	int yakRideLeft;
	bool postYakRide;
	GameObject yakRideEnd;
	Transform yak;
	bool flapMap, flapRunning;
	float nextFlapZ;
	readonly LinkedList<Transform> flapColumns = new LinkedList<Transform>();
	readonly Stack<Transform> freeFlapColumns = new Stack<Transform>();
	bool cupidMap;
	float cupidDistance, cupidLastZ, cupidLaid;
	Transform lastHeart;
	readonly List<GameObject> hearts = new List<GameObject>();
	bool candyMelt;
	float flyClearTo = START_Z;
	#endregion

	#region Property
	public GameWorld World {
		get { return world; }
	}

	public GameWorld NextWorld {
		set { nextWorld = value; }
	}

	public bool WorldChanged {
		get { return worldChanged; }
	}

	public bool AllowRecycle {
		get { return allowRecycle; }
		set { allowRecycle = value; }
	}
	#endregion

	#region Init
	void Awake() {
		instance = this;
		name = "Map Manager";
		mapTransform = transform;
		objectManager = FindOrCreateRoot("Object Manager");
		coinManager = FindOrCreateRoot("Coin Manager");

		if(!coinsReady) {
			CoinController.InitStaticResources();
			coinsReady = true;
		}
		// Built once and shared across instances, like the kinds' rows.
		if(graph == null)
			BuildGraph();
		bunnyBand = PersonalManager.Instance.GetDragonAccType() == DragonAccType.BUNNY_BAND;

		RestartGameMap(true);
	}

	static Transform FindOrCreateRoot(string rootName) {
		GameObject go = GameObject.Find(rootName);
		if(go == null)
			go = new GameObject(rootName);
		return go.transform;
	}

	// b may follow a when a lane free at the end of a is not blocked at the start of b
	static void BuildGraph() {
		rows = new string[SECTIONS.Length][];
		for(int i = 0; i < SECTIONS.Length; i++)
			rows[i] = SECTIONS[i].Split('|');

		graph = new MapGraph(SECTIONS.Length);
		for(int a = 0; a < SECTIONS.Length; a++) {
			string last = rows[a][rows[a].Length - 1];
			for(int b = 0; b < SECTIONS.Length; b++) {
				string first = rows[b][0];
				// A kind never follows itself. One lane is enough: it must be free (. or c) at the
				// end of a and not hold W, T or Y at the start of b, since B, R, b and G can be
				// jumped or slid. Example: "B.c" may precede "R.c" through the middle lane. ".W."
				// (end of "W.W|.W.") may not precede "WRW", because no free lane of it is open
				// there.
				for(int lane = 0; lane < 3 && a != b; lane++) {
					if(".c".IndexOf(last[lane]) >= 0 && "WTY".IndexOf(first[lane]) < 0) {
						graph.AddNeighbor(a, b);
						break;
					}
				}
			}
		}
	}
	#endregion

	#region Static
	public static void SetMapLimit(int limit) {
		mapLimit = limit;
	}

	public static void AccelerateYakRun(float acceleration) {
		yakRunSpeed += acceleration;
	}
	#endregion

	#region Update
	void Update() {
		LayTo(AnchorZ() + LAY_AHEAD);
		if(allowRecycle)
			RecycleBehind();

		RunnerController runner = GameManager.Runner;
		if(runner == null)
			return;
		if(worldChanged && worldStart != null && runner.RunnerPosition.z >= worldStart.ground.position.z)
			worldChanged = false;
		if(cupidMap)
			UpdateCupid(runner);
		if(flapRunning)
			UpdateFlap(runner.RunnerPosition.z);
		RecycleHearts();
	}

	void FixedUpdate() {
		RunnerController runner = GameManager.Runner;
		if(runner == null)
			return;
		UpdateCandyMelt(runner);
		if(runner.IsStop())
			return;

		float z = runner.RunnerPosition.z;
		foreach(GameObject b in buffaloes) {
			if(!b.activeInHierarchy || !b.collider.enabled)	// pushed away
				continue;
			Transform t = b.transform;
			Vector3 p = t.position;
			// Buffaloes charge only within 80 ahead, 0.3 a physics step plus AccelerateYakRun. The
			// speed goes back to 0.3 on RestartGameMap.
			if(p.z > z && p.z - z < YAK_RUN_RANGE) {
				p.z -= yakRunSpeed;
				t.position = p;
			}
		}
	}

	// The runner's z, or the camera's when there is no runner
	float AnchorZ() {
		RunnerController runner = GameManager.Runner;
		if(runner != null)
			return runner.RunnerPosition.z;
		Camera cam = Camera.main;
		return cam != null ? cam.transform.position.z : 0f;
	}

	float NextZ() {
		if(sections.Count == 0)
			return START_Z;
		Section s = sections.Last.Value;
		return s.ground.position.z + s.length;
	}

	void LayTo(float front) {
		while(NextZ() < front)
			LaySection();
	}

	void RecycleBehind() {
		float back = AnchorZ();
		Camera cam = Camera.main;
		// Recycling measures from whichever of the runner and the camera is further back.
		if(cam != null && cam.transform.position.z < back)
			back = cam.transform.position.z;
		back -= RECYCLE_BEHIND;

		while(sections.Count > 0) {
			Section s = sections.First.Value;
			// A section goes once its end falls behind that point. Sections are in z order, so the
			// loop stops at the first one that stays.
			if(s.ground.position.z + s.length >= back)
				break;
			RecycleFirst();
		}
	}

	void UpdateCupid(RunnerController runner) {
		float z = runner.RunnerPosition.z;
		float dz = z - cupidLastZ;
		cupidLastZ = z;
		// Only forward moves shorter than LAY_AHEAD count towards the stretch.
		if(dz > 0f && dz < LAY_AHEAD)		// not across a relocation
			cupidDistance += dz;

		if(cupidDistance >= CUPID_LENGTH) {
			cupidMap = false;
			runner.StopCupid();
			Singleton<GameManager>.Instance.NextWorld();
		}
		else
			LayHearts(z + LAY_AHEAD);
	}

	// Candy ground melts under the dragon's fire breath: the runner slows (a full stall ends the run) and recovers after
	void UpdateCandyMelt(RunnerController runner) {
		Section s = SectionAt(runner.RunnerPosition.z);
		// The ground melts only in a Candy section while something is burnt and the breath is on.
		// It does not melt when stopped or paused.
		bool melt = s != null && s.groundWorld.world == GameWorld.Candy && BurnableBehaviour.IsBurnt
			&& DragonController.UsingFireBreath && !runner.IsStop() && !Singleton<GameManager>.Instance.IsPaused();
		if(melt != candyMelt) {
			candyMelt = melt;
			runner.OnCandyMelt(melt);
		}
		if(melt)
			runner.Accelerate(-CANDY_MELT);
	}
	#endregion

	#region Lay
	void LaySection() {
		float z = NextZ();
		GameWorld prevWorld = world;
		bool newWorld = nextWorld != world;
		world = nextWorld;

		if(yakRideLeft > 0) {
			LayYakRideSection(z, newWorld, prevWorld);
			return;
		}

		bool course = tutorial && laid < TUTORIAL_END;
		// The section stays plain in these cases: before SAFE_START, throughout Valentine, on the
		// tutorial course, for one section after a yak ride, and up to the flight's clear point.
		bool plain = laid < SAFE_START || world == GameWorld.Valentine || course || postYakRide || z < flyClearTo;
		int kind = plain ? -1 : ChooseKind();
		string[] sectionRows = plain ? PLAIN : rows[kind];
		postYakRide = false;

		// Each row is 30 long: "BBB|RRR|bTb" gives 90, and PLAIN gives 60.
		Section s = NewSection(z, sectionRows.Length * ROW_LENGTH);
		s.kind = kind;
		for(int r = 0; r < sectionRows.Length; r++) {
			for(int lane = 0; lane < 3; lane++)
				SpawnCell(s, sectionRows[r], lane, (r + 0.5f) * ROW_LENGTH);
		}
		if(course)
			LayTutorial(s);

		if(world != GameWorld.Valentine) {
			if(plain && laid > 0f)
				SpawnCoins(s, Random.Range(0, 3), 1.5f * ROW_LENGTH);

			// Only the first row decides the lane of a pickup or trigger. It gets none if that row
			// has no free lane.
			int lane = FreeLane(sectionRows[0]);
			string special = lane < 0 || course ? null : ChooseSpecial();
			if(special != null)
				Place(s, Take(special), (lane - 1) * LANE_X, 0.5f * ROW_LENGTH + PICKUP_OFFSET_Z);
		}
		else if(newWorld)
			Place(s, Take("ValentineGate"), 0f, 5f);

		lastKind = kind;
		AddSection(s, newWorld, prevWorld);
	}

	void AddSection(Section s, bool newWorld, GameWorld prevWorld) {
		laid += s.length;
		sections.AddLast(s);

		if(newWorld) {
			worldStart = s;
			// Stays set until the runner reaches this section (Update) or the section is recycled
			// (RecycleFirst).
			worldChanged = true;
			RaiseWorldChanged(prevWorld);
		}
		else if(worldChanged && worldStart == null)		// the first section of the world was taken back
			worldStart = s;
	}

	// The rows of the tutorial course that fall in this section, from the checkpoint on
	void LayTutorial(Section s) {
		float z = s.ground.position.z;
		for(int i = 0; i < TUTORIAL_Z.Length; i++) {
			float rowZ = TUTORIAL_Z[i];
			// Rows before the checkpoint are skipped. Each other row goes into the section that
			// contains its z, at local z rowZ - z.
			if(rowZ < tutorialFrom || rowZ < z || rowZ >= z + s.length)
				continue;
			for(int lane = 0; lane < 3; lane++)
				SpawnCell(s, TUTORIAL_ROWS[i], lane, rowZ - z);
		}
	}

	// One row of the yak ride: a fence across the track to jump with coins over it, the end in the last
	void LayYakRideSection(float z, bool newWorld, GameWorld prevWorld) {
		Section s = NewSection(z, ROW_LENGTH);
		s.kind = -1;
		float middle = 0.5f * ROW_LENGTH;
		yakRideLeft--;
		// Counts down from 10. The first section (9 left) is empty, the next eight each hold a
		// fence, and the last holds YakRideEnd. The section after the ride is then laid plain.
		if(yakRideLeft == 0) {
			yakRideEnd = Place(s, Take("YakRideEnd"), 0f, middle);
			postYakRide = true;
		}
		else if(yakRideLeft < YAK_RIDE_SECTIONS - 1) {
			Place(s, Take("Fence"), 0f, middle);
			for(int i = -1; i <= 1; i++) {
				GameObject coin = SpawnCoin(s, 0f, z + middle + i * COIN_STEP);
				coin.transform.position = new Vector3(0f, COIN_Y + 4f, z + middle + i * COIN_STEP);		// at the top of the jump
			}
		}
		AddSection(s, newWorld, prevWorld);
	}

	void RaiseWorldChanged(GameWorld prevWorld) {
		PseudoSkybox skybox = (PseudoSkybox)FindObjectOfType(typeof(PseudoSkybox));
		if(skybox != null)
			skybox.SetSkybox(world);
		if(OnWorldChanged != null)
			OnWorldChanged(prevWorld, world);
	}

	int ChooseKind() {
		// Random.Range with ints excludes the upper bound, so kinds run from 0 to limit - 1.
		// Options stay empty after a plain section (lastKind -1) or when no neighbour lies below
		// the limit; then any kind below the limit is taken.
		int limit = System.Math.Min(mapLimit, SECTIONS.Length);
		options.Clear();
		if(lastKind >= 0) {
			foreach(int k in graph.GetNeighbors(lastKind)) {
				if(k < limit)
					options.Add(k);
			}
		}
		if(options.Count == 0)
			return Random.Range(0, limit);
		return options[Random.Range(0, options.Count)];
	}

	static int FreeLane(string row) {
		int start = Random.Range(0, 3);
		for(int i = 0; i < 3; i++) {
			int lane = (start + i) % 3;
			if(row[lane] == '.' || row[lane] == 'c')
				return lane;
		}
		return -1;
	}

	// At most one pickup or trigger a section, each at its own interval of laid distance
	string ChooseSpecial() {
		if(laid >= nextMiniGame) {
			nextMiniGame = laid + Random.Range(1000f, 1600f);
			return MINI_GAMES[Random.Range(0, MINI_GAMES.Length)];
		}
		if(laid >= nextChest) {
			bool xmas = PersonalManager.Instance.GetStaffType() == StaffType.XMAS_TREE;
			nextChest = laid + Random.Range(1800f, 2800f) * (xmas ? 0.5f : 1f);
			return "Chest";
		}
		if(laid >= nextDiamond) {
			nextDiamond = laid + Random.Range(2400f, 3600f);
			return "Diamond";
		}
		if(laid >= nextEgg) {
			nextEgg = laid + Random.Range(350f, 650f) * (bunnyBand ? 0.5f : 1f);
			return "Egg";
		}
		if(laid >= nextPowerUp) {
			nextPowerUp = laid + Random.Range(250f, 450f);
			return POWER_UPS[Random.Range(0, POWER_UPS.Length)];
		}
		return null;
	}

	void SpawnCell(Section s, string row, int lane, float localZ) {
		float x = (lane - 1) * LANE_X;
		char cell = row[lane];
		if(world == GameWorld.Ruins)		// nothing burns in the ruins: the dragon's fireballs go for the runner
			cell = cell == 'B' ? 'R' : cell == 'T' ? 'W' : cell == 'b' ? '.' : cell;
		switch(cell) {
		case 'c':
			SpawnCoins(s, lane, localZ);
			break;
		case 'B':
			Place(s, Take("Bush"), x, localZ);
			break;
		case 'R':
			Place(s, Take("Root"), x, localZ);
			break;
		case 'W':
			Place(s, Take("Wall"), x, localZ);
			break;
		case 'G':
			Place(s, Take("Gate"), x, localZ);
			break;
		case 'Y':
			Place(s, Take("YakRun"), x, localZ).animation.Play("Run");
			break;
		case 'T':
			// A 'b' cell spawns nothing itself; it only turns on the matching branch of the tree
			// beside it.
			SpawnTree(s, x, localZ, lane > 0 && row[lane - 1] == 'b', lane < 2 && row[lane + 1] == 'b');
			break;
		}
	}

	void SpawnTree(Section s, float x, float localZ, bool left, bool right) {
		GameObject tree = Take("Tree");
		Transform t = tree.transform;
		Transform branchL = t.Find("BranchL"), branchR = t.Find("BranchR");
		// Pooled trees keep the branch state of their last use, so both branches are set every
		// time.
		branchL.gameObject.SetActive(left);
		branchR.gameObject.SetActive(right);
		Place(s, tree, x, localZ);

		WorldTree wt = tree.GetComponent<WorldTree>();
		if(left)
			wt.AddChildren(branchL);
		if(right)
			wt.AddChildren(branchR);
	}

	void SpawnCoins(Section s, int lane, float localZ) {
		// The six coins are centred on localZ, 3 apart: localZ 45 gives 37.5, 40.5 ... 52.5.
		float z = s.ground.position.z + localZ - (COIN_COUNT - 1) * COIN_STEP * 0.5f;
		for(int i = 0; i < COIN_COUNT; i++)
			SpawnCoin(s, (lane - 1) * LANE_X, z + i * COIN_STEP);
	}

	// A coin at x, z; it goes back to the pool with the section s (or with the list of a mini-game map)
	GameObject SpawnCoin(Section s, float x, float z) {
		GameObject coin = Take("Coin");
		coin.transform.position = new Vector3(x, COIN_Y, z);
		coin.SetActive(true);
		// The coin may come from the pool in a collected state, so it is reset.
		coin.GetComponent<CoinController>().ResetState();
		// With a null section the caller keeps the coin (the tako jump list) and must put it away
		// itself.
		if(s != null)
			s.items.Add(coin);
		return coin;
	}

	// An item two levels below "Object Manager": root / section / item
	GameObject Place(Section s, GameObject go, float x, float localZ) {
		Transform t = go.transform;
		t.parent = s.group;
		t.localPosition = new Vector3(x, 0f, localZ);
		t.localRotation = Quaternion.identity;
		// Inactive children are included, so a hidden branch also takes the current world.
		foreach(WorldObject wo in t.GetComponentsInChildren<WorldObject>(true))
			wo.world = world;
		go.SetActive(true);
		s.items.Add(go);
		return go;
	}

	Section NewSection(float z, float length) {
		Section s;
		if(freeSections.Count > 0)
			s = freeSections.Pop();
		else {
			// A new section is built only when the free stack is empty. Reused sections keep their
			// ground, group and banks and are only resized below.
			s = new Section();
			GameObject ground = new GameObject("Ground");
			ground.tag = "Ground";
			s.ground = ground.transform;
			s.ground.parent = mapTransform;
			s.groundBox = ground.AddComponent<BoxCollider>();
			s.groundWorld = ground.AddComponent<WorldObject>();
			s.group = new GameObject("Section").transform;
			s.group.parent = objectManager;
			s.scenery = new GameObject("Side Scenery");
			s.scenery.transform.parent = s.ground;
			s.sceneryBoxes = new BoxCollider[] { Scenery(s.scenery.transform, -SCENERY_X), Scenery(s.scenery.transform, SCENERY_X) };
		}
		s.length = length;
		s.ground.position = new Vector3(0f, 0f, z);
		s.groundBox.size = new Vector3(TRACK_WIDTH, GROUND_DEPTH, length);
		// The top of the box lies at y 0. It spans from the section's z to z + length.
		s.groundBox.center = new Vector3(0f, -GROUND_DEPTH * 0.5f, length * 0.5f);
		s.groundWorld.world = world;
		foreach(BoxCollider bank in s.sceneryBoxes)
			bank.size = new Vector3(SCENERY_WIDTH, 6f, length);
		s.scenery.transform.localPosition = new Vector3(0f, 0f, length * 0.5f);
		s.scenery.SetActive(sceneryShown);
		s.ground.gameObject.SetActive(true);
		// The group sits at the section's z, so Place takes local z along the section.
		s.group.position = new Vector3(0f, 0f, z);
		s.group.gameObject.SetActive(true);
		return s;
	}

	void RecycleFirst() {
		Section s = sections.First.Value;
		sections.RemoveFirst();
		Recycle(s);
		// The world's first section has gone behind, so the change counts as passed.
		if(s == worldStart)
			worldChanged = false;
	}

	// Takes back the last section (a mini-game map replaces what was laid ahead)
	void RecycleLast() {
		Section s = sections.Last.Value;
		sections.RemoveLast();
		Recycle(s);
		// Laid distance is taken back too, so SAFE_START, the tutorial end and the pickup
		// intervals measure only what is on the track.
		laid -= s.length;
		if(s == worldStart)
			worldStart = null;
	}

	void Recycle(Section s) {
		PutAway(s.items);
		s.ground.gameObject.SetActive(false);
		s.group.gameObject.SetActive(false);
		freeSections.Push(s);
	}

	void PutAway(List<GameObject> items) {
		foreach(GameObject go in items) {
			go.SetActive(false);
			// Pools are keyed by the object's name, which Create sets to its kind. A renamed
			// object goes to another pool.
			Pool(go.name).Push(go);
		}
		items.Clear();
	}

	// The section under z, or null
	Section SectionAt(float z) {
		foreach(Section s in sections) {
			float start = s.ground.position.z;
			if(z >= start && z < start + s.length)
				return s;
		}
		return null;
	}

	// Clears the track ahead of z: later sections go back, obstacles of the section at z ahead of it are put out
	void ClearAhead(float z) {
		// At least one section always stays. Sections starting at or before z are kept.
		while(sections.Count > 1 && sections.Last.Value.ground.position.z > z)
			RecycleLast();
		Section s = SectionAt(z);
		if(s == null)
			return;
		foreach(GameObject go in s.items) {
			// Obstacles ahead are only deactivated; they stay in items and go back to their pool
			// with the section.
			if(go.transform.position.z > z && System.Array.IndexOf(OBSTACLES, go.name) >= 0)
				go.SetActive(false);
		}
	}

	Stack<GameObject> Pool(string kind) {
		Stack<GameObject> pool;
		if(!pools.TryGetValue(kind, out pool)) {
			pool = new Stack<GameObject>();
			pools[kind] = pool;
		}
		return pool;
	}

	GameObject Take(string kind) {
		Stack<GameObject> pool = Pool(kind);
		// A new object comes out of Create active. Place or the caller sets its final state.
		return pool.Count > 0 ? pool.Pop() : Create(kind);
	}
	#endregion

	#region Create
	GameObject Create(string kind) {
		GameObject go = new GameObject(kind);
		switch(kind) {
		case "Coin":
			go.transform.parent = coinManager;
			go.AddComponent<MeshRenderer>();
			Trigger(go, new Vector3(2f, 2f, 2f), -1f);
			go.AddComponent<CoinController>();
			break;
		case "Bush":
			Obstacle(go, "Bush", new Vector3(2.4f, 1.4f, 1.2f), 0f, true);
			break;
		case "Root":
			Obstacle(go, "Root", new Vector3(3.2f, 0.8f, 1.2f), 0f, false);
			break;
		case "Wall":
			Obstacle(go, "Untagged", new Vector3(3.2f, 5f, 1.5f), 0f, false);
			break;
		case "Tree":
			Obstacle(go, "Tree", new Vector3(2f, 8f, 2f), 0f, true);
			go.AddComponent<WorldTree>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<TransparentObstacle>();
			Branch(go, "BranchL", -1f);
			Branch(go, "BranchR", 1f);
			break;
		case "Gate":
			Obstacle(go, "Branch", new Vector3(LANE_X, 5f, 1.2f), 1.8f, false);
			break;
		case "Fence":
			Obstacle(go, "Untagged", new Vector3(TRACK_WIDTH, FENCE_HEIGHT, 1f), 0f, false);
			break;
		case "YakRideEnd":
			go.tag = "YakRideEnd";
			Box(go, new Vector3(TRACK_WIDTH, 20f, 1f), 0f);
			break;
		case "SuperEmblem":
			Trigger(go, Vector3.one * 2f, -1f).AddComponent<SuperEmblem>();
			break;
		case "YakRun":
			Obstacle(go, "YakRun", new Vector3(2.6f, 2.6f, 3.6f), 0f, false);
			go.AddComponent<Animation>();
			buffaloes.Add(go);
			break;
		case "Magnet":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<MagnetScript>();
			break;
		case "CoinX2":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<CoinX2Script>();
			break;
		case "Barrier":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<BarrierScript>();
			break;
		case "DoubleJump":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<DoubleJumpScript>();
			break;
		case "Diamond":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<DiamondScript>();
			break;
		case "Chest":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<ChestScript>();
			break;
		case "Egg":
			Trigger(go, Vector3.one * 2f, 0f);
			new GameObject("Sign").transform.parent = go.transform;
			go.AddComponent<DragonEggScript>();
			break;
		case "PhoneBooth":
			Trigger(go, new Vector3(2.4f, 3f, 2.4f), 0f).AddComponent<Animation>();
			go.AddComponent<PhoneBoothBehaviour>();
			break;
		case "YakRide":
			Trigger(go, new Vector3(3f, 3f, 3f), 0f).AddComponent<YakRideTrigger>();
			GameObject standing = new GameObject("Yak");
			standing.tag = "Yak";
			standing.transform.parent = go.transform;
			Box(standing, new Vector3(2.4f, 2.4f, 3f), 0f).center = new Vector3(0f, 1.2f, 3f);
			break;
		case "TakoJump":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<WorldObject>();
			go.AddComponent<TakoJumpTrigger>();
			break;
		case "Flap":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<WorldObject>();
			go.AddComponent<FlapTrigger>();
			break;
		case "JJD":
			Trigger(go, Vector3.one * 2f, 0f).AddComponent<JJDTrigger>();
			break;
		case "ValentineGate":
			Trigger(go, new Vector3(TRACK_WIDTH, 6f, 1f), 0f).AddComponent<Animation>();
			go.AddComponent<ValentineGate>();
			break;
		}
		return go;
	}

	// A box standing at height y
	static BoxCollider Box(GameObject go, Vector3 size, float y) {
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		// The bottom of the box lies at y. The gate (y 1.8, height 5) spans 1.8 to 6.8, leaving
		// room to slide under. A coin trigger at y -1 spans -1 to 1 around the coin.
		box.center = new Vector3(0f, y + size.y * 0.5f, 0f);
		return box;
	}

	static GameObject Trigger(GameObject go, Vector3 size, float y) {
		Box(go, size, y).isTrigger = true;
		return go;
	}

	static void Obstacle(GameObject go, string tag, Vector3 size, float y, bool burnable) {
		go.tag = tag;
		Box(go, size, y);
		go.AddComponent<WorldObject>();
		go.AddComponent<PushBehaviour>();
		if(burnable)
			go.AddComponent<BurnableBehaviour>();
	}

	// A bank beside the track at x, as long as its section
	static BoxCollider Scenery(Transform parent, float x) {
		GameObject go = new GameObject("Scenery");
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, 0f, 0f);
		// Banks stand at x -9 and 9 (7 + 2). The left one turns +0.5 degrees and the right one
		// -0.5, towards the track.
		go.transform.localEulerAngles = new Vector3(0f, -Mathf.Sign(x) * SCENERY_TOE_IN, 0f);
		return Box(go, new Vector3(SCENERY_WIDTH, 6f, 1f), 0f);
	}

	// A branch over the lane beside the trunk, high enough to slide under
	static void Branch(GameObject tree, string branchName, float side) {
		GameObject branch = new GameObject(branchName);
		branch.transform.parent = tree.transform;
		// The branch centre lies 3.5 beside the trunk. At 5 wide it covers 1 to 6, across the
		// neighbouring lane at 4.
		branch.transform.localPosition = new Vector3(side * 3.5f, 0f, 0f);
		Obstacle(branch, "Branch", new Vector3(5f, 1.4f, 1.2f), 1.8f, true);
	}
	#endregion

	#region Map
	public void Reset() {
		RestartGameMap(true);
	}

	// Clears every map and lays the start map of the Normal world; safeStart keeps its first stretch free
	public void RestartGameMap(bool safeStart) {
		tutorial = false;
		cupidMap = candyMelt = false;
		yakRunSpeed = YAK_RUN_SPEED;
		RecycleTakoJumpMap();
		CleanFlapMap();
		foreach(GameObject heart in hearts)
			heart.SetActive(false);
		lastHeart = null;
		ShowScenery(true);

		GameWorld prevWorld = world;
		world = nextWorld = GameWorld.Normal;
		worldChanged = false;
		worldStart = null;
		if(prevWorld != world)
			RaiseWorldChanged(prevWorld);

		LayStartMap(safeStart);
	}

	void LayStartMap(bool safeStart) {
		while(sections.Count > 0)
			RecycleFirst();
		if(yak != null)
			yak.gameObject.SetActive(false);
		yakRideLeft = 0;
		postYakRide = false;
		yakRideEnd = null;
		flyClearTo = START_Z;

		// Without a safe start, laid already counts as SAFE_START, so the first section may hold
		// obstacles.
		laid = safeStart ? 0f : SAFE_START;
		lastKind = -1;
		// All pickup and trigger counters are measured on the laid distance from SAFE_START, which
		// ChooseSpecial compares to laid.
		nextPowerUp = SAFE_START + Random.Range(100f, 300f);
		nextEgg = SAFE_START + Random.Range(200f, 500f);
		nextChest = SAFE_START + Random.Range(1800f, 2800f);
		nextDiamond = SAFE_START + Random.Range(2400f, 3600f);
		nextMiniGame = SAFE_START + Random.Range(1000f, 1600f);
		LayTo(AnchorZ() + LAY_AHEAD);
	}

	// A safe start position on the ground at the runner's z, clear of what killed it; a yak ride carries on from there
	public Vector3 LoadReviveMap() {
		float z = AnchorZ();
		foreach(Section s in sections) {
			foreach(GameObject go in s.items) {
				if(!go.activeSelf || System.Array.IndexOf(OBSTACLES, go.name) < 0)
					continue;
				float d = go.transform.position.z - z;
				// Buffaloes are cleared further ahead, since they charge at the runner from up to
				// YAK_RUN_RANGE away.
				float ahead = REVIVE_CLEAR_AHEAD + (go.name == "YakRun" ? YAK_RUN_RANGE : 0f);
				if(d > -REVIVE_CLEAR_BEHIND && d < ahead)
					go.SetActive(false);
			}
		}
		LayTo(z + LAY_AHEAD);

		RunnerController runner = GameManager.Runner;
		if(runner != null && runner.IsYakRide) {
			// RunnerController.Revive keeps it as ResumeLastYakRide; the runner mounts the yak again here
			yak.gameObject.SetActive(false);
			// The new mount goes 10 ahead of the runner, in the section that contains that z.
			Section s = SectionAt(z + REVIVE_CLEAR_BEHIND);
			if(s != null)
				Place(s, Take("YakRide"), 0f, z + REVIVE_CLEAR_BEHIND - s.ground.position.z);
		}
		return new Vector3(0f, 0f, z);
	}

	public Transform GetCoinManager() {
		return coinManager;
	}

	public void OnDragonAccChanged(DragonAccType acc) {
		bunnyBand = acc == DragonAccType.BUNNY_BAND;
	}
	#endregion

	#region Tutorial
	// The course GameManager.DoTutorial walks: jump (z 90-240), lanes (240-360), slide (360-480), burnables (480-600)
	public void LoadTutorialMap() {
		tutorial = true;
		tutorialFrom = 0f;
		LayStartMap(true);
	}

	// The course again after a death, from the checkpoint: burned blocks of 30 rows and numSection rows passed
	public void ResetTutorial(int burned, float zCheckpoint, int numSection) {
		tutorial = true;
		// Example: burned 1 and numSection 5 give 120 + (30 + 5) * 4 = 260, so rows before z 260
		// are left out.
		tutorialFrom = TUTORIAL_START + (burned * TUTORIAL_BLOCK + numSection) * TUTORIAL_ROW;
		LayStartMap(true);
		LayTo(zCheckpoint + LAY_AHEAD);
	}
	#endregion

	#region TakoJump
	public void ShowScenery(bool show) {
		sceneryShown = show;
		foreach(Section s in sections)
			s.scenery.SetActive(show);
	}

	// Platforms up from a base at the runner (x -30, the camera's z), each a bounce above the last and to the other side,
	// coins over them and the prizes (a chest and a diamond, either ends the jump) on the top one
	public void LoadTakoJumpMap(GameWorld w) {
		RecycleTakoJumpMap();
		if(takoJumpGroup == null) {
			takoJumpGroup = new GameObject("Tako Jump Map").transform;
			takoJumpGroup.parent = objectManager;
			for(int i = 0; i <= TAKO_JUMP_PLATFORMS; i++) {
				GameObject platform = new GameObject(i == 0 ? "Ground" : "Platform");
				platform.tag = "Ground";
				platform.transform.parent = takoJumpGroup;
				platform.AddComponent<WorldObject>();
				// With y at -GROUND_DEPTH the box's top is flush with the platform's own y.
				Box(platform, i == 0 ? new Vector3(4f, GROUND_DEPTH, 18f) : new Vector3(4f, GROUND_DEPTH, 5f), -GROUND_DEPTH);
				takoJumpPlatforms.Add(platform.transform);
			}
		}

		float z = AnchorZ();
		takoJumpGroup.position = new Vector3(TAKO_JUMP_X, 0f, z);
		takoJumpGroup.gameObject.SetActive(true);
		for(int i = 0; i <= TAKO_JUMP_PLATFORMS; i++) {
			Transform platform = takoJumpPlatforms[i];
			// The base (18 long) sits at the camera's z. The other platforms alternate -5 and +5
			// and climb 12 each, so the top one stands at y 120.
			float dz = i == 0 ? 0f : (i % 2 == 1 ? -TAKO_JUMP_OFFSET_Z : TAKO_JUMP_OFFSET_Z);
			platform.localPosition = new Vector3(0f, i * TAKO_JUMP_STEP_Y, dz);
			platform.GetComponent<WorldObject>().world = w;
			// Coins sit on platforms 1 to 9, 2 above. The top one holds the prizes instead.
			if(i > 0 && i < TAKO_JUMP_PLATFORMS) {
				GameObject coin = SpawnCoin(null, TAKO_JUMP_X, z + dz);
				coin.transform.position = platform.position + new Vector3(0f, 2f, 0f);
				takoJumpItems.Add(coin);
			}
		}

		Vector3 top = takoJumpPlatforms[TAKO_JUMP_PLATFORMS].position;
		TakoJumpPrize("Chest", top + new Vector3(0f, 0f, -1.5f));
		TakoJumpPrize("Diamond", top + new Vector3(0f, 0f, 1.5f));
	}

	void TakoJumpPrize(string kind, Vector3 position) {
		GameObject prize = Take(kind);
		prize.transform.parent = takoJumpGroup;
		prize.transform.position = position;
		prize.SetActive(true);
		takoJumpItems.Add(prize);
	}

	public void RecycleTakoJumpMap() {
		PutAway(takoJumpItems);
		if(takoJumpGroup != null)
			takoJumpGroup.gameObject.SetActive(false);
	}
	#endregion

	#region YakRide
	// The rideable yak: the runner while riding
	public Transform GetTransformYak() {
		if(yak == null) {
			GameObject go = new GameObject("Yak");
			go.tag = "Player";
			CharacterController cc = go.AddComponent<CharacterController>();
			cc.center = new Vector3(0f, 1.3f, 1.5f);		// the body ahead of the rider's seat
			cc.radius = 0.6f;
			cc.height = 2.6f;
			go.AddComponent<Animation>();
			GameObject dust = new GameObject("Dust");
			dust.AddComponent<ParticleSystem>();
			dust.transform.parent = go.transform;
			go.AddComponent<YakController>();
			yak = go.transform;
		}
		yak.gameObject.SetActive(true);
		return yak;
	}

	// The ride replaces what was laid ahead of the runner; after a revive (ResumeLastYakRide) the rest of it still lies ahead
	public void LoadYakRideMap() {
		RunnerController runner = GameManager.Runner;
		// After a revive the ride carries on, since the rest of it still lies ahead.
		if(runner.ResumeLastYakRide && yakRideEnd != null && yakRideEnd.activeSelf)
			return;
		ClearAhead(runner.RunnerPosition.z);
		yakRideLeft = YAK_RIDE_SECTIONS;
		LayTo(AnchorZ() + LAY_AHEAD);
	}

	public void LoadMapPostYakRide() {
		yakRideLeft = 0;
		if(yakRideEnd != null)
			yakRideEnd.SetActive(false);
		yakRideEnd = null;
	}
	#endregion

	#region Fly
	// The Super Tako's flight from z: coins snaking across the lanes and the Super Tako chips on the dragon's line
	public void SpawnFlyingCoin(float z) {
		RunnerController runner = GameManager.Runner;
		// FLY_SPEED_Z counts per physics step and the duration in seconds. Example: a speed of 1,
		// 3 s and a 0.02 step give 150 units, so 25 coins at FLY_COIN_STEP 6.
		float length = RunnerController.FLY_SPEED_Z * runner.GetFlyDuration() / Time.fixedDeltaTime;
		int count = (int)(length / FLY_COIN_STEP);
		// LaySection keeps every section from here up to the clear point plain.
		flyClearTo = z + length + FLY_LANDING_CLEAR;
		ClearAhead(z);
		LayTo(z + LAY_AHEAD);
		for(int i = 0; i < count; i++) {
			float coinZ = z + FLY_COIN_START + i * FLY_COIN_STEP;
			// Runs of five coins in lanes 0, 1, 2, 1, then the pattern repeats: left, middle,
			// right, middle.
			int lane = (i / 5) % 4;
			if(lane == 3)
				lane = 1;
			// Middle-lane coins within one step of a chip are left out.
			if(lane == 1 && System.Array.Exists(FLY_CHIPS_Z, c => Mathf.Abs(z + c - coinZ) < FLY_COIN_STEP))
				continue;
			Section s = SectionAt(coinZ);
			if(s == null)
				continue;
			GameObject coin = SpawnCoin(s, (lane - 1) * LANE_X, coinZ);
			coin.transform.position = new Vector3((lane - 1) * LANE_X, RunnerController.FLY_POSY, coinZ);
		}

		foreach(float chipZ in FLY_CHIPS_Z) {
			Section s = SectionAt(z + chipZ);
			if(s == null)
				continue;
			GameObject chip = Place(s, Take("SuperEmblem"), 0f, z + chipZ - s.ground.position.z);
			// Place puts the chip on the ground; it is then lifted to flight height.
			chip.transform.position = new Vector3(0f, RunnerController.FLY_POSY, z + chipZ);
		}
	}
	#endregion

	#region Flappy
	// Columns of FLAP_GROUND_COUNT blocks across the flight line every FLAPMAP_DISTANCE along -z from the rider, each with a
	// gap of three blocks around RandomGroundCount; the first gap at the rider's height
	public void LoadFlapMap(GameWorld w) {
		CleanFlapMap();
		flapMap = true;
		nextFlapZ = AnchorZ() + FlappyManager.FLAP_START_OFFSET_Z;
		for(int i = 0; i < FLAP_COLUMNS; i++)
			LayFlapColumn(i == 0);
	}

	public void StartFlapMap(GameWorld w) {
		flapRunning = flapMap;
	}

	public void StopFlapMap() {
		flapRunning = false;
	}

	public void CleanFlapMap() {
		flapMap = flapRunning = false;
		while(flapColumns.Count > 0) {
			Transform column = flapColumns.First.Value;
			flapColumns.RemoveFirst();
			column.gameObject.SetActive(false);
			freeFlapColumns.Push(column);
		}
	}

	// Passed columns go back and new ones are laid ahead
	void UpdateFlap(float z) {
		// Columns are laid towards -z, so the first in the list is the oldest. Each one that
		// passes is replaced at once, keeping FLAP_COLUMNS columns.
		while(flapColumns.Count > 0 && flapColumns.First.Value.position.z > z + FlappyManager.RECYCLE_DISTANCE) {
			Transform column = flapColumns.First.Value;
			flapColumns.RemoveFirst();
			column.gameObject.SetActive(false);
			freeFlapColumns.Push(column);
			LayFlapColumn(false);
		}
	}

	void LayFlapColumn(bool first) {
		const int n = FlappyManager.FLAP_GROUND_COUNT;
		float blockHeight = (FlappyManager.FLAP_MAX_Y - FlappyManager.FLAP_MIN_Y) / n;
		Transform column;
		if(freeFlapColumns.Count > 0)
			column = freeFlapColumns.Pop();
		else {
			column = new GameObject("Flap Column").transform;
			column.parent = objectManager;
			for(int i = 0; i < n; i++) {
				GameObject block = new GameObject("FlapGround");
				block.transform.parent = column;
				block.transform.localPosition = new Vector3(0f, FlappyManager.FLAP_MIN_Y + i * blockHeight, 0f);
				Box(block, new Vector3(FLAP_WIDTH, blockHeight, FLAP_DEPTH), 0f);
			}
		}
		// The first gap sits at the block index of the rider's height.
		int gap = first ? (int)((FlappyManager.RIDER_POS_Y - FlappyManager.FLAP_MIN_Y) / blockHeight)
			: FlappyManager.RandomGroundCount(n);
		for(int i = 0; i < n; i++)
			column.GetChild(i).gameObject.SetActive(Mathf.Abs(i - gap) > 1);
		column.position = new Vector3(FlappyManager.FLAP_START_X, 0f, nextFlapZ);
		column.gameObject.SetActive(true);
		flapColumns.AddLast(column);
		// Columns are laid towards -z.
		nextFlapZ -= FlappyManager.FLAPMAP_DISTANCE;
	}
	#endregion

	#region Cupid
	// Valentine: CupidHeart targets ahead in the lanes for the cupid stretch; then the runner lands and the next world follows
	public void LoadCupidMap() {
		cupidMap = true;
		cupidDistance = 0f;
		cupidLastZ = AnchorZ();
		// Starts one step before 30, so the first row of hearts lies 30 ahead.
		cupidLaid = CUPID_HEART_START - CUPID_HEART_STEP;
		lastHeart = null;
		LayHearts(cupidLastZ + LAY_AHEAD);
	}

	// Rows of one or two hearts up to front, while the stretch lasts
	void LayHearts(float front) {
		// With no heart laid yet, rows start from the distance already laid beyond the distance
		// flown.
		float z = lastHeart != null ? lastHeart.position.z : cupidLastZ + cupidLaid - cupidDistance;
		// Hearts stop before the 800 of the stretch; the last row is at most 792 laid.
		while(z + CUPID_HEART_STEP < front && cupidLaid + CUPID_HEART_STEP < CUPID_LENGTH) {
			z += CUPID_HEART_STEP;
			cupidLaid += CUPID_HEART_STEP;
			int lane = Random.Range(0, 3);
			if(Random.Range(0, 2) == 0)
				Heart(((lane + Random.Range(1, 3)) % 3 - 1) * LANE_X, z);
			lastHeart = Heart((lane - 1) * LANE_X, z).transform;
		}
	}

	// A heart straight under "Object Manager" (GameManager relocates them even when shot)
	GameObject Heart(float x, float z) {
		GameObject heart = hearts.Find(h => !h.activeSelf);
		if(heart == null) {
			heart = new GameObject("CupidHeart");
			heart.tag = "CupidHeart";
			heart.transform.parent = objectManager;
			Box(heart, new Vector3(2f, 2f, 1f), -1f);
			hearts.Add(heart);
		}
		heart.transform.position = new Vector3(x, CUPID_HEART_Y, z);
		heart.SetActive(true);
		return heart;
	}

	void RecycleHearts() {
		float back = AnchorZ() - RECYCLE_BEHIND;
		foreach(GameObject heart in hearts) {
			if(heart.activeSelf && heart.transform.position.z < back)
				heart.SetActive(false);
		}
	}
	#endregion
}
