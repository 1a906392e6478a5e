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

	// Valentine: the cupid stretch, then the next world
	const float CUPID_LENGTH = 800f;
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
	static readonly string[] OBSTACLES = { "Bush", "Root", "Wall", "Tree", "YakRun" };
	static readonly string[] POWER_UPS = { "Magnet", "CoinX2", "Barrier", "DoubleJump" };
	static readonly string[] MINI_GAMES = { "PhoneBooth", "YakRide", "TakoJump", "Flap", "JJD" };

	static string[][] rows;
	static MapGraph graph;		// which kind may follow which

	class Section {
		public int kind;
		public float length;
		public Transform ground;
		public BoxCollider groundBox;
		public WorldObject groundWorld;
		public Transform group;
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

	// Mini-game and special maps (laid by issue "MapManager's mini-game maps")
	bool tutorial;
	int tutorialBurned;
	float tutorialCheckpoint;
	int tutorialSection;
	bool sceneryShown = true;
	bool takoJumpMap;
	GameWorld takoJumpWorld;
	bool yakRideMap;
	Transform yak;
	float flyingCoinZ;
	bool flapMap, flapRunning;
	GameWorld flapWorld;
	bool cupidMap;
	float cupidDistance, cupidLastZ;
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
		if(worldChanged && runner.RunnerPosition.z >= worldStart.ground.position.z)
			worldChanged = false;
		if(cupidMap)
			UpdateCupid(runner);
	}

	void FixedUpdate() {
		RunnerController runner = GameManager.Runner;
		if(runner == null || runner.IsStop())
			return;

		float z = runner.RunnerPosition.z;
		foreach(GameObject b in buffaloes) {
			if(!b.activeInHierarchy || !b.collider.enabled)	// pushed away
				continue;
			Transform t = b.transform;
			Vector3 p = t.position;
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
		if(cam != null && cam.transform.position.z < back)
			back = cam.transform.position.z;
		back -= RECYCLE_BEHIND;

		while(sections.Count > 0) {
			Section s = sections.First.Value;
			if(s.ground.position.z + s.length >= back)
				break;
			RecycleFirst();
		}
	}

	void UpdateCupid(RunnerController runner) {
		float z = runner.RunnerPosition.z;
		float dz = z - cupidLastZ;
		cupidLastZ = z;
		if(dz > 0f && dz < LAY_AHEAD)		// not across a relocation
			cupidDistance += dz;

		if(cupidDistance >= CUPID_LENGTH) {
			cupidMap = false;
			runner.StopCupid();
			Singleton<GameManager>.Instance.NextWorld();
		}
	}
	#endregion

	#region Lay
	void LaySection() {
		float z = NextZ();
		GameWorld prevWorld = world;
		bool newWorld = nextWorld != world;
		world = nextWorld;

		bool plain = laid < SAFE_START || world == GameWorld.Valentine || (tutorial && laid < TUTORIAL_END);
		int kind = plain ? -1 : ChooseKind();
		string[] sectionRows = plain ? PLAIN : rows[kind];

		Section s = NewSection(z, sectionRows.Length * ROW_LENGTH);
		s.kind = kind;
		for(int r = 0; r < sectionRows.Length; r++) {
			for(int lane = 0; lane < 3; lane++)
				SpawnCell(s, sectionRows[r], lane, (r + 0.5f) * ROW_LENGTH);
		}

		if(world != GameWorld.Valentine) {
			if(plain && laid > 0f)
				SpawnCoins(s, Random.Range(0, 3), 1.5f * ROW_LENGTH);

			int lane = FreeLane(sectionRows[0]);
			string special = lane < 0 ? null : ChooseSpecial();
			if(special != null)
				Place(s, Take(special), (lane - 1) * LANE_X, 0.5f * ROW_LENGTH + PICKUP_OFFSET_Z);
		}
		else if(newWorld)
			Place(s, Take("ValentineGate"), 0f, 5f);

		laid += s.length;
		lastKind = kind;
		sections.AddLast(s);

		if(newWorld) {
			worldStart = s;
			worldChanged = true;
			RaiseWorldChanged(prevWorld);
		}
	}

	void RaiseWorldChanged(GameWorld prevWorld) {
		PseudoSkybox skybox = (PseudoSkybox)FindObjectOfType(typeof(PseudoSkybox));
		if(skybox != null)
			skybox.SetSkybox(world);
		if(OnWorldChanged != null)
			OnWorldChanged(prevWorld, world);
	}

	int ChooseKind() {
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
		switch(row[lane]) {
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
		case 'Y':
			Place(s, Take("YakRun"), x, localZ).animation.Play("Run");
			break;
		case 'T':
			SpawnTree(s, x, localZ, lane > 0 && row[lane - 1] == 'b', lane < 2 && row[lane + 1] == 'b');
			break;
		}
	}

	void SpawnTree(Section s, float x, float localZ, bool left, bool right) {
		GameObject tree = Take("Tree");
		Transform t = tree.transform;
		Transform branchL = t.Find("BranchL"), branchR = t.Find("BranchR");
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
		float z = s.ground.position.z + localZ - (COIN_COUNT - 1) * COIN_STEP * 0.5f;
		for(int i = 0; i < COIN_COUNT; i++) {
			GameObject coin = Take("Coin");
			coin.transform.position = new Vector3((lane - 1) * LANE_X, COIN_Y, z + i * COIN_STEP);
			coin.SetActive(true);
			coin.GetComponent<CoinController>().ResetState();
			s.items.Add(coin);
		}
	}

	// An item two levels below "Object Manager": root / section / item
	GameObject Place(Section s, GameObject go, float x, float localZ) {
		Transform t = go.transform;
		t.parent = s.group;
		t.localPosition = new Vector3(x, 0f, localZ);
		t.localRotation = Quaternion.identity;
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
			s = new Section();
			GameObject ground = new GameObject("Ground");
			ground.tag = "Ground";
			s.ground = ground.transform;
			s.ground.parent = mapTransform;
			s.groundBox = ground.AddComponent<BoxCollider>();
			s.groundWorld = ground.AddComponent<WorldObject>();
			s.group = new GameObject("Section").transform;
			s.group.parent = objectManager;
		}
		s.length = length;
		s.ground.position = new Vector3(0f, 0f, z);
		s.groundBox.size = new Vector3(TRACK_WIDTH, GROUND_DEPTH, length);
		s.groundBox.center = new Vector3(0f, -GROUND_DEPTH * 0.5f, length * 0.5f);
		s.groundWorld.world = world;
		s.ground.gameObject.SetActive(true);
		s.group.position = new Vector3(0f, 0f, z);
		s.group.gameObject.SetActive(true);
		return s;
	}

	void RecycleFirst() {
		Section s = sections.First.Value;
		sections.RemoveFirst();
		foreach(GameObject go in s.items) {
			go.SetActive(false);
			Pool(go.name).Push(go);
		}
		s.items.Clear();
		s.ground.gameObject.SetActive(false);
		s.group.gameObject.SetActive(false);
		freeSections.Push(s);
		if(s == worldStart)
			worldChanged = false;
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
		return pool.Count > 0 ? pool.Pop() : Create(kind);
	}
	#endregion

	#region Create
	GameObject Create(string kind) {
		GameObject go = new GameObject(kind);
		switch(kind) {
		case "Coin":
			go.transform.parent = coinManager;
			go.AddComponent<Renderer>();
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
			go.AddComponent<Renderer>();
			go.AddComponent<TransparentObstacle>();
			Branch(go, "BranchL", -1f);
			Branch(go, "BranchR", 1f);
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

	// A branch over the lane beside the trunk, high enough to slide under
	static void Branch(GameObject tree, string branchName, float side) {
		GameObject branch = new GameObject(branchName);
		branch.transform.parent = tree.transform;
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
		takoJumpMap = yakRideMap = flapMap = flapRunning = cupidMap = false;
		sceneryShown = true;
		yakRunSpeed = YAK_RUN_SPEED;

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

		laid = safeStart ? 0f : SAFE_START;
		lastKind = -1;
		nextPowerUp = SAFE_START + Random.Range(100f, 300f);
		nextEgg = SAFE_START + Random.Range(200f, 500f);
		nextChest = SAFE_START + Random.Range(1800f, 2800f);
		nextDiamond = SAFE_START + Random.Range(2400f, 3600f);
		nextMiniGame = SAFE_START + Random.Range(1000f, 1600f);
		LayTo(AnchorZ() + LAY_AHEAD);
	}

	// A safe start position on the ground at the runner's z, clear of what killed it
	public Vector3 LoadReviveMap() {
		float z = AnchorZ();
		foreach(Section s in sections) {
			foreach(GameObject go in s.items) {
				if(!go.activeSelf || System.Array.IndexOf(OBSTACLES, go.name) < 0)
					continue;
				float d = go.transform.position.z - z;
				float ahead = REVIVE_CLEAR_AHEAD + (go.name == "YakRun" ? YAK_RUN_RANGE : 0f);
				if(d > -REVIVE_CLEAR_BEHIND && d < ahead)
					go.SetActive(false);
			}
		}
		LayTo(z + LAY_AHEAD);
		return new Vector3(0f, 0f, z);
	}

	public Transform GetCoinManager() {
		return coinManager;
	}

	public void OnDragonAccChanged(DragonAccType acc) {
		bunnyBand = acc == DragonAccType.BUNNY_BAND;
	}
	#endregion

	#region MiniGame
	// Tutorial: no obstacles to the end of the course
	public void LoadTutorialMap() {
		tutorial = true;
		LayStartMap(true);
	}

	public void ResetTutorial(int burned, float zCheckpoint, int numSection) {
		tutorialBurned = burned;
		tutorialCheckpoint = zCheckpoint;
		tutorialSection = numSection;
		tutorial = true;
		LayStartMap(true);
		LayTo(zCheckpoint + LAY_AHEAD);
	}

	public void ShowScenery(bool show) {
		sceneryShown = show;
	}

	public void LoadTakoJumpMap(GameWorld w) {
		takoJumpWorld = w;
		takoJumpMap = true;
	}

	public void RecycleTakoJumpMap() {
		takoJumpMap = false;
	}

	// The rideable yak: the runner while riding
	public Transform GetTransformYak() {
		if(yak == null) {
			GameObject go = new GameObject("Yak");
			go.tag = "Player";
			CharacterController cc = go.AddComponent<CharacterController>();
			cc.center = new Vector3(0f, 1.3f, 0f);
			cc.radius = 1f;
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

	public void LoadYakRideMap() {
		yakRideMap = true;
	}

	public void LoadMapPostYakRide() {
		yakRideMap = false;
	}

	public void SpawnFlyingCoin(float z) {
		flyingCoinZ = z;
	}

	public void LoadFlapMap(GameWorld w) {
		flapWorld = w;
		flapMap = true;
		flapRunning = false;
	}

	public void StartFlapMap(GameWorld w) {
		flapWorld = w;
		flapRunning = flapMap;
	}

	public void StopFlapMap() {
		flapRunning = false;
	}

	public void CleanFlapMap() {
		flapMap = flapRunning = false;
	}

	// Valentine: after the cupid stretch the runner lands and the next world follows
	public void LoadCupidMap() {
		cupidMap = true;
		cupidDistance = 0f;
		cupidLastZ = AnchorZ();
	}
	#endregion
}
