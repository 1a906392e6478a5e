/*
 * Holds the player's persistent profile in one lazily created singleton. The profile covers
 * currencies, collected parts, unlocked staffs, dragons, costumes and accessories, boosts, upgrade
 * levels, the daily challenge and the level missions. The constructor loads the saved profile, or
 * builds defaults and saves them, then rebuilds the arrays at their current enum sizes and
 * restores or rerolls the daily challenge. Most mutators call SaveData, which only raises the
 * AnyPendingSave flag. The file is written only when Save runs: it packs every field into a
 * PersonalData, serializes it as XML, Base64-encodes it, overwrites the file and clears the flag.
 */
using System.Xml.Serialization;
using UnityEngine;
using System;
using System.IO;

public class PersonalManager
{
	public const string HOME_URL = "http://game.example";
	public const string PUB_ID = "YOUR_PUB_ID";
	private const string CHECK_URL = HOME_URL + "/checkin.php";

	private static PersonalManager mInstance;

	private const string personalFile = "own.dat";

	/// <summary>
	/// These are the part counts needed per staff. Each GetPart0XLeft subtracts the held count from
	/// one of them, so a result of zero or less means enough parts are held.
	/// </summary>
	public const int CRYSTALS_STAFF2 = 5;

	public const int CRYSTALS_STAFF3 = 10;

	public const int CRYSTALS_STAFF4 = 16;
	
	public const int CRYSTALS_STAFF5 = 20;

	private readonly string filePath;

	// Data here

	private long bestScore;

	private int coins;

	private bool finishTutorial;
	
	private int diamonds;

	private int dragonEggs;

	private int part02;

	private int part03;
	
	private int part04;
	
	private int part05;

	/// <summary>
	/// These are the inclusive bounds for the daily egg target rolled in ResetDailyChallenge.
	/// </summary>
	private readonly int[] dailyChallengeValues = new int[] {7, 14};

	/// <summary>
	/// Holds one offer counter per staff type except the first, indexed by staff type minus one
	/// (see AddOffer).
	/// </summary>
	private int[] staffOffered;

	private bool[] staffUnlocked;

	/// <summary>
	/// Holds a count per boost power-up, indexed by PowerUp value. It always has four entries.
	/// </summary>
	private int[] boostItems;

	/// <summary>
	/// Has one row per upgradable power-up, indexed by PowerUp value. Each row holds the value at
	/// upgrade levels 0 to 5, and upgradeLevels stores each row's current column.
	/// </summary>
	private readonly int[][] upgradeValues = new int[][]
		{
			// Duration
			new int[] {20, 25, 30, 35, 40, 45},
			// Magnet Radius
			new int[] {20, 25, 30, 35, 40, 45},
			// Super Vision
			new int[] {3, 4, 5, 6, 7, 8}, 
			// Boost 
			new int[] {1, 2, 3, 4, 5, 6}
		};
	
	

	// Settings postponed to save data
	private GameEnum.StaffType staffType;

	private bool coinX2Forever;

	private bool likeFB;

	private bool followTwitter;

	private bool rateUs;

	/// <summary>
	/// Seconds left until the next local midnight, counted down by DecrementDailyTime.
	/// </summary>
	private int dailyTimeLeft;

	/// <summary>
	/// The start of this session, or the time of the last in-session daily reset.
	/// </summary>
	private DateTime playTime;

	private GameEnum.ChallengeItem challengeType;

	private int itemCollected;

	private int targetItemCollected;

	private bool challengeCompleted;

	private GameEnum.ChallengeItem dailyRewardType;

	private int dailyRewardCount;

	private bool dailyRewardClaimed;

	private int nSuperTakos;

	private int nYakRides;
	
	private bool[] dragonUnlocked;


	private GameEnum.DragonType dragonType;

	private bool oneTimeBonus;

	private int laterLeft;
	
	private string leaderboardName;
	
	private int[] upgradeLevels;

	// Daily check in

	private void CheckIn()
	{
		
		WWWForm form = new WWWForm();
		form.AddField("id", PUB_ID);
		WWW www = new WWW(CHECK_URL, form);
	}

	//  Singleton
	public static PersonalManager Instance
	{
		get {
			// The first access runs the constructor, so the file load happens then.
			if(mInstance == null) {
				mInstance = new PersonalManager();
			}
			return mInstance;
		}
	}

	private PersonalManager()
	{
		filePath = Path.Combine(Application.persistentDataPath, personalFile);

		// This is captured before loading because both the new-day check against the saved ticks
		// and the midnight countdown are measured from it.
		playTime = DateTime.Now;

		PersonalData data = LoadData();
		// With no save file, a new player gets 5 diamonds, only the first staff, dragon, costume
		// and accessory unlocked, and two "later" uses. Save then runs at once so the file exists.
		if (data == null) {
			bestScore = 0;
			coins = 0;
			finishTutorial = false;
			diamonds = 5;
			dragonEggs = 0;
			part02 = 0;
			part03 = 0;
			part04 = 0;
			part05 = 0;

			staffUnlocked = new bool[Enum.GetNames(typeof(GameEnum.StaffType)).Length];
			staffUnlocked[0] = true;
			staffType = GameEnum.StaffType.LEVEL1;
			// This array is one shorter than the staff enum because the first staff type has no
			// offer slot.
			staffOffered = new int[staffUnlocked.Length - 1];
			boostItems = new int[4];
			coinX2Forever = false;
			likeFB = false;
			followTwitter = false;
			rateUs = false;
			oneTimeBonus = false;
			laterLeft = 2;
			ResetDailyChallenge();

			nSuperTakos = 0;
			nYakRides = 0;

			dragonUnlocked = new bool[NDRAGONS];
			dragonUnlocked[0] = true;
			dragonType = GameEnum.DragonType.DRAGON0;

			MissionLevel = 1;
			
			costumeUnlocked = new bool[Enum.GetNames(typeof(GameEnum.CostumeType)).Length];
			costumeUnlocked[0] = true;
			costumeType = GameEnum.CostumeType.NORMAL;
			
			dragonAccUnlocked = new bool[Enum.GetNames(typeof(GameEnum.DragonAccType)).Length];
			dragonAccUnlocked[0] = true;
			dragonAccType = GameEnum.DragonAccType.NONE;
			
			// Holds one level per PowerUp value except the last enum member. All levels start at
			// 0, which is the first column of upgradeValues.
			upgradeLevels = new int[Enum.GetNames(typeof(GameEnum.PowerUp)).Length - 1];

			// Construct and save
			Save ();
		} else {  // Data exists!
			bestScore = data.bestScore;
			coins = data.coins;
			finishTutorial = data.finishTut;
			diamonds = data.diamonds;
			dragonEggs = data.dragonEggs;
			part02 = data.part02;
			part03 = data.part03;
			part04 = data.part04;
			part05 = data.part05;
			
			coinX2Forever = data.coinX2Forever;
			likeFB = data.likeFB;
			followTwitter = data.followTwitter;
			rateUs = data.rateUs;

			// Arrays are allocated at the current enum sizes and the saved values are copied in,
			// so entries added to an enum since the save start false or zero. The copy needs each
			// saved array to be no longer than its new one.
			staffUnlocked = new bool[Enum.GetNames(typeof(GameEnum.StaffType)).Length];
			for (int i=0; i < data.staffUnlocked.Length; i++) {
				staffUnlocked[i] = data.staffUnlocked[i];
			}
			staffType = data.staffType;
			staffOffered = new int[staffUnlocked.Length - 1];
			for (int i=0; i < data.staffOffered.Length; i++) {
				staffOffered[i] = data.staffOffered[i];
			}
			boostItems = new int[4];
			for (int i=0; i < data.boostItems.Length; i++) {
				boostItems[i] = data.boostItems[i];
			}

			// A new daily challenge is rolled when the current time is later than the save and
			// falls on a different calendar date. For example, a save at 23:50 and a start at
			// 00:10 the next day trigger a reset. If the saved ticks are not earlier than now, the
			// stored challenge is kept.
			long ticks = playTime.Ticks - data.lastTicks;
			if (ticks > 0 && playTime.Date != new DateTime(data.lastTicks).Date) {
				ResetDailyChallenge();
				SaveData ();
			} else {
				// ResetDailyChallenge never produces a zero target, so a stored target of 0 also
				// leads to a fresh roll.
				if (data.targetItemCollected > 0) {
					challengeType = data.challengeType;
					itemCollected = data.itemCollected;
					targetItemCollected = data.targetItemCollected;
					challengeCompleted = data.challengeCompleted;
					dailyRewardType = data.dailyRewardType;
					dailyRewardCount = data.dailyRewardCount;
					dailyRewardClaimed = data.dailyRewardClaimed;
				} else {
					ResetDailyChallenge();
					SaveData ();
				}
			}

			nSuperTakos = data.nSuperTakos;
			nYakRides = data.nYakRides;

			dragonUnlocked = new bool[NDRAGONS];
			for (int i=0; i < data.dragonUnlocked.Length; i++) {
				dragonUnlocked[i] = data.dragonUnlocked[i];
			}
			dragonType = data.dragonType;

			oneTimeBonus = data.oneTimeBonus;
			laterLeft = data.laterLeft;
			
			leaderboardName = data.leaderboardName;
			
			MissionLevel = data.missionLevel;
			// The mission arrays keep their field-initialized sizes of 3, 3 and 4, so the saved
			// arrays must fit them.
			for (int i=0; i < data.levelMissionsCompleted.Length; i++) {
				levelMissionsCompleted[i] = data.levelMissionsCompleted[i];
			}
			for (int i=0; i < data.levelMissionsClaimed.Length; i++) {
				levelMissionsClaimed[i] = data.levelMissionsClaimed[i];
			}
			for (int i=0; i < data.missionCounts.Length; i++) {
				missionCounts[i] = data.missionCounts[i];
			}


			// A stored level below 1 is rebuilt from the unlocked dragons. Here locked is the
			// first locked dragon's index minus one, and each pair of dragons forms a group.
			// Groups 1 and 2 add 3 and 5 levels, later groups add 9 each, and an odd count adds
			// groupCount, or 4 from group 3 on. For example, if the first locked dragon is 4, then
			// locked is 3 and groupCount is 2, giving 1+3=4, plus 2 for the odd count, so level 6.
			if (MissionLevel < 1) {
				
				int locked = FirstLockedDragon() - 1;
				if (locked > 0) {
					int groupCount = 1 + locked / 2;
					int ml = 1;
					for (int i = 1; i < groupCount; i++) {
					    if (i < 3) {
							ml += (1 << i) + 1;
						} else {
							ml += 9;
					    }
					}
					
					if ( (locked & 1) == 1) {
						if (groupCount < 3) {
							ml += groupCount;
						} else {
							ml += 4;
						}
					}
					MissionLevel = ml;
				    // Mission progress is cleared because it does not belong to the rebuilt level.
				    ResetLevelMission();
				} else {
					MissionLevel = 1;
				}
				SaveData();
			}
			
			costumeUnlocked = new bool[Enum.GetNames(typeof(GameEnum.CostumeType)).Length];
			for (int i=0; i < data.costumeUnlocked.Length; i++) {
				costumeUnlocked[i] = data.costumeUnlocked[i];
			}
			costumeType = data.costumeType;
			
			dragonAccUnlocked = new bool[Enum.GetNames(typeof(GameEnum.DragonAccType)).Length];
			for (int i=0; i < data.dragonAccUnlocked.Length; i++) {
				dragonAccUnlocked[i] = data.dragonAccUnlocked[i];
			}
			dragonAccType = data.dragonAccType;
			
			upgradeLevels = new int[Enum.GetNames(typeof(GameEnum.PowerUp)).Length - 1];
			for (int i=0; i < data.upgradeLevels.Length; i++) {
				upgradeLevels[i] = data.upgradeLevels[i];
			}
		}

		// Check in
		CheckIn();

		// Today's midnight plus one day is the next midnight. For example, starting at 18:30:00
		// leaves 19800 seconds.
		DateTime tomorrow = new DateTime(playTime.Year, playTime.Month, playTime.Day);
		tomorrow = tomorrow.AddDays(1);
		dailyTimeLeft = (int) new TimeSpan(tomorrow.Ticks - playTime.Ticks).TotalSeconds;
	}

	/// <summary>
	/// This is also the value FirstLockedDragon returns when every dragon is unlocked.
	/// </summary>
	public static readonly int NDRAGONS = Enum.GetNames(typeof(GameEnum.DragonType)).Length;

	public string LeaderboardName {
		get {
			return leaderboardName;
		}
		set {
			leaderboardName = value;
			SaveData();
		}
	}
	
	internal int DailyTimeLeft {
		get {
			return dailyTimeLeft;
		}
	}

	internal bool DailyRewardClaimed {
		get {
			return dailyRewardClaimed;
		}	
	}

	/// <summary>
	/// Counts down one second per step for n steps. Once the count is at zero, each further step
	/// checks whether the day of the month has changed. On a new day it restarts the 86400-second
	/// count, rolls a new challenge and returns true. While the day stays the same, the count stays
	/// at zero and the method returns false.
	/// </summary>
	internal bool DecrementDailyTime(int n = 1)
	{
		bool changed = false;
	
		for (int i=0; i < n; i++) {
			if (dailyTimeLeft > 0) {
				--dailyTimeLeft;
			} else {
				DateTime now = DateTime.Now;
				if (playTime.Day != now.Day) {
					playTime = now;
					dailyTimeLeft = 86400; // 24 hours, in seconds
					ResetDailyChallenge();
					SaveData ();
					changed = true;
				}
			}
		}
		return changed;
	}

	private void ResetDailyChallenge()
	{
		// The int overload of Random.Range excludes its maximum, hence the +1: the target is 7 to
		// 14 inclusive.
		int challengeItemCount = UnityEngine.Random.Range(dailyChallengeValues[0], dailyChallengeValues[1] + 1);
		
		// The reset clears progress, completion and the claim flag. It leaves dailyRewardType and
		// dailyRewardCount as they are.
		challengeType = GameEnum.ChallengeItem.DRAGON_EGG;
		
		targetItemCollected = challengeItemCount;
		itemCollected = 0;
		challengeCompleted = false;
		dailyRewardClaimed = false;

	}

	public void AddCoin(int c)
	{
		coins += c;
		SaveData();
	}

	private bool AddBestScore(long score)
	{
		// Only a strictly higher score replaces the best, so a tie keeps the old value and returns
		// false.
		bool newBestScore = IsBestScore(score);
		if (newBestScore) {
			bestScore = score;
		}
		return newBestScore;
	}

	public void FinishTutorial()
	{
		finishTutorial = true;
		
		SaveData ();
	}
	
	/// <summary>
	/// Adds the run's coins, updates the best score, and returns whether the score is a new best.
	/// </summary>
	public bool AddResultData(long score, int coins)
	{
		this.coins += coins;
		bool newBestScore = AddBestScore(score);
		
		// Save immediately
		SaveData();
		return newBestScore;
	}

	private bool IsBestScore(long score)
	{
		return score > bestScore;
	}

	public long GetBestScore()
	{
		return bestScore;
	}

	public int GetCoinsCount()
	{
		return coins;
	}

	public bool UseCoins(int n)
	{
		// When there are too few coins, the method returns false and changes nothing. The other
		// Use* spenders work the same way.
		if (coins < n) {
			return false;
		}
		
		coins -= n;
		
		SaveData ();
		
		return true;
	}

	public void AddDiamond()
	{
		AddDiamond(1);
	}

	public void AddDiamond(int n)
	{
		diamonds += n;
		
		SaveData ();
	}

	public bool UseDiamonds(int n)
	{
		if (diamonds < n) {
			return false;
		}
		
		diamonds -= n;
		
		SaveData ();
		
		return true;
	}

	public void AddDragonEgg()
	{
		
		// Challenge progress counts only while below the target, so itemCollected stops at the
		// target here, while the egg total always grows.
		if ( challengeType == GameEnum.ChallengeItem.DRAGON_EGG ) {
			if ( itemCollected < targetItemCollected ) {
				AddItemCollected();
			}
		}
		
		++dragonEggs;
		
		SaveData ();
		
	}
	
	private void AddItemCollected()
	{
		++itemCollected;
		
		if ( itemCollected >= targetItemCollected ) {
			
		}
	}
	

	public bool UseDragonEggs(int n)
	{
		if (dragonEggs < n) {
			return false;
		}
		
		dragonEggs -= n;
		
		SaveData ();
		
		return true;
	}

	public void SetChallengeCompleted()
	{
		challengeCompleted = true;
		
		SaveData ();
	}

	public int GetDragonEggsCount()
	{
		return dragonEggs;
	}

	public int GetItemCollected()
	{
		return itemCollected;
	}

	public int GetTargetItemCollected()
	{
		return targetItemCollected;
	}

	public GameEnum.ChallengeItem GetChallengeType()
	{
		return challengeType;
	}

	public bool IsChallengeCompleted()
	{
		return challengeCompleted;
	}

	public int GetDiamondsCount()
	{
		return diamonds;
	}

	public bool IsFinishTutorial()
	{
		return finishTutorial;
	}


	public void AddPart02 ()
	{
		++ part02;
		
		SaveData ();
	}

	public void AddPart03 ()
	{
		++ part03;
		
		SaveData ();
	}
	
	public void AddPart04 ()
	{
		++ part04;
		
		SaveData ();
	}
	
	public void AddPart05 ()
	{
		++ part05;
		
		SaveData ();
	}

	public int GetPart02Count()
	{
		return part02;
	}

	public int GetPart03Count()
	{
		return part03;
	}
	
	public int GetPart04Count()
	{
		return part04;
	}
	
	public int GetPart05Count()
	{
		return part05;
	}

	public bool HasStaff(GameEnum.StaffType type)
	{
		return staffUnlocked[(int)type];
	}

	public GameEnum.StaffType GetStaffType()
	{
		return staffType;
	}

	public bool UsePart02(int n)
	{
		if (part02 < n)
			return false;
		
		part02 -= n;
		
		SaveData ();
		
		return true;
	}

	public bool UsePart03(int n)
	{
		if (part03 < n)
			return false;
		
		part03 -= n;
		
		SaveData ();
		
		return true;
	}
	
	public bool UsePart04(int n)
	{
		if (part04 < n)
			return false;
		
		part04 -= n;
		
		SaveData ();
		
		return true;
	}
	
	public bool UsePart05(int n)
	{
		if (part05 < n)
			return false;
		
		part05 -= n;
		
		SaveData ();
		
		return true;
	}

	public int GetPart02Left()
	{
		// The result goes negative when more parts are held than the staff needs.
		return CRYSTALS_STAFF2 - part02;
	}

	public int GetPart03Left()
	{
		return CRYSTALS_STAFF3 - part03;
	}
	
	public int GetPart04Left()
	{
		return CRYSTALS_STAFF4 - part04;
	}
	
	public int GetPart05Left()
	{
		return CRYSTALS_STAFF5 - part05;
	}

	public void UnlockStaff(GameEnum.StaffType type)
	{
		staffUnlocked[(int)type] = true;
		
		SaveData ();
	}

	public void SetStaffType(GameEnum.StaffType type)
	{
		// Selecting a locked staff is ignored without any signal to the caller.
		if (staffUnlocked[(int)type]) {
			staffType = type;
			
			SaveData ();
		}
	}

	public void AddBoostItem(GameEnum.PowerUp p)
	{
		boostItems[(int)p] ++;
		
		SaveData ();
	}

	public void AddBoostItem(GameEnum.PowerUp p, int n)
	{
		boostItems[(int)p] += n;
		
		SaveData ();
	}

	public bool UseBoostItem(GameEnum.PowerUp p)
	{
		int index = (int)p;
		// Consumes one boost and returns true only when the count is positive.
		if (boostItems[index] > 0) {
			boostItems[index] --;
			SaveData ();
			return true;
		}
		
		return false;
	}

	public int GetBoostItemCount(GameEnum.PowerUp p)
	{
		int index = (int)p;
		// Values at or beyond the four slots report 0 instead of indexing past the array.
		if (index >= boostItems.Length) {
			return 0;
		}
		
		return boostItems[(int)p];
	}

	public bool HasBoostItem()
	{
		int length = 4;
		
		for (int i=0; i < length; i++) {
			if (boostItems[i] > 0) {
				return true;	
			}	
		}
		
		return false;
	}
	
	public void UpgradePowerUp(GameEnum.PowerUp p)
	{
		// At the top level, 5, the next level is -1, so nothing changes.
		int nextIndex = GetNextUpgradeLevel(p);
		if (nextIndex > 0) {
			upgradeLevels[(int) p] = nextIndex;
		}
	}
	
	public int GetUpgradeLevel(GameEnum.PowerUp p)
	{
		int index = (int) p;
		
		return upgradeLevels[index];
	}
	
	public int GetNextUpgradeLevel(GameEnum.PowerUp p)
	{
		int index = (int) p;
		int currentIndex = upgradeLevels[index];
		int nextIndex = currentIndex + 1;
		// Each row has 6 entries, so level 4 returns 5 and level 5 returns -1.
		if (nextIndex < upgradeValues[index].Length) {
			return nextIndex;
		}
		
		return -1;
	}
	
	public int GetUpgradeValue(GameEnum.PowerUp p)
	{
		int index = (int) p;
		int currentIndex = upgradeLevels[index];
		// For example, row 1 at level 2 gives 30.
		return upgradeValues[index][currentIndex];
	}
	
	public int GetNextUpgradeValue(GameEnum.PowerUp p)
	{
		int index = (int) p;
		int nextIndex = GetNextUpgradeLevel(p);
		if ( nextIndex > 0 ) {
			return upgradeValues[index][nextIndex];
		}
		
		return -1;
	}
	
	public bool IsLiked()
	{
		return likeFB;
	}
	
	public bool IsFollowed() 
	{
		return followTwitter;
	}
	
	public bool IsRated()
	{
		return rateUs;
	}

	public bool IsCoinX2Forever()
	{
		return coinX2Forever;
	}

	public void SetFBLike(bool like)
	{
		// The social and bonus setters don't call SaveData, so their values reach the file with
		// the next Save.
		likeFB = like;
	}

	public void SetFollowTwitter(bool follow)
	{
		followTwitter = follow;
	}

	public void SetRateUs(bool rate)
	{
		rateUs = rate;
	}

	public void SetCoinX2Forever()
	{
		coinX2Forever = true;
		
		SaveData ();
	}
	
	internal void SetDragonType(GameEnum.DragonType t)
	{
		if ( IsDragonUnlocked(t) ) {
			dragonType = t;
			SaveData();
		}
	}
	
	internal GameEnum.DragonType GetDragonType()
	{
		return dragonType;
	}
	
	internal bool IsDragonUnlocked(GameEnum.DragonType t)
	{
		return dragonUnlocked[(int)t];
	}
	
	internal int FirstLockedDragon()
	{
		// Returns the index of the first locked dragon, or NDRAGONS when all are unlocked.
		for (int i=0; i < dragonUnlocked.Length; i++) {
			if (!dragonUnlocked[i]) return i;
		}
		
		return NDRAGONS;
	}

	internal int GetSuperTakos()
	{
		return nSuperTakos;
	}

	internal int GetYakRides()
	{
		return nYakRides;
	}

	internal void AddYakRide(int n)
	{
		// A non-positive n is ignored, and the total is capped at 200. AddSuperTako does the same
		// with a cap of 150.
		if (n > 0) {
			nYakRides += n;
			if (nYakRides > 200) {
				nYakRides = 200;
			}
			SaveData();
		}
	}

	internal void AddSuperTako(int n)
	{
		if( n > 0 ) {
			nSuperTakos += n;
			if (nSuperTakos > 150) {
				nSuperTakos = 150;
			}
			SaveData();
		}
	}
	
	internal void SetOneTimeBonus()
	{
		oneTimeBonus = true;
	}
	
	internal bool GetOneTimeBonus()
	{
		return oneTimeBonus;
	}
	
	internal void UseLater()
	{
		// Each call subtracts one and marks a pending save.
		--laterLeft;
		SaveData();
	}
	
	internal int GetLaterLeft()
	{
		return laterLeft;
	}
	
	// Check
	public bool AnyPendingSave {
		get {
			return anyPendingSave;
		}
	}
	
	// Save
	
	public void Save()
	{		
		
		// The save time's ticks are stored so the next load can tell whether the calendar date has
		// changed.
		DateTime today = DateTime.Now;
		
		var data = new PersonalData(bestScore, coins, finishTutorial, diamonds, dragonEggs, 
			part02, part03, part04, part05, staffUnlocked, staffType, 
			boostItems, coinX2Forever, likeFB, followTwitter, rateUs,
			today.Ticks, today.Day, challengeType, itemCollected, targetItemCollected, 
			challengeCompleted, nSuperTakos, nYakRides, dragonUnlocked, dragonType, staffOffered,
			oneTimeBonus, laterLeft,
			leaderboardName,
			dailyRewardType, dailyRewardCount, dailyRewardClaimed,
			MissionLevel, levelMissionsCompleted, levelMissionsClaimed, missionCounts,
			costumeUnlocked, costumeType, dragonAccUnlocked, dragonAccType, upgradeLevels);
		
		// The profile is serialized into memory and stored as Base64 text. File.Create truncates
		// any existing file, so each write replaces the whole profile.
		using (MemoryStream memoryStream = new MemoryStream()) {
			XmlSerializer oXmlSerializer = new XmlSerializer(typeof(PersonalData));
			oXmlSerializer.Serialize(memoryStream, data);
			
			string xml = Convert.ToBase64String(memoryStream.ToArray());
			
			// Write encoded data
			using( StreamWriter w = new StreamWriter(File.Create(filePath))) {
				w.Write(xml);
			}
			
			if (anyPendingSave) {
				anyPendingSave = false;
			}
		}

	}
	
	private bool anyPendingSave = false;

	// Save for minor data
	private void SaveData()
	{

		// This only raises the pending flag. Nothing is written until Save runs.
		if (!anyPendingSave) {
			anyPendingSave = true;
		}
	}

	// Serialize Personal
	private PersonalData LoadData()
	{
		// A missing file returns null, which makes the constructor build defaults.
		if (!File.Exists(filePath)) {
			return null;
		}
		
		using( StreamReader reader = new StreamReader(File.OpenRead(filePath))) {
			string xml = reader.ReadToEnd();
			
			// Decode data
			byte[] personalBytes = Convert.FromBase64String(xml);
			using (MemoryStream memoryStream = new MemoryStream(personalBytes)) {
				XmlSerializer oXmlSerializer = new XmlSerializer(typeof(PersonalData));
				return (PersonalData) oXmlSerializer.Deserialize(memoryStream);
			}
		}
	}
	
	internal void UnlockDragon(GameEnum.DragonType t)
	{
		int index = (int) t;
		if ( !dragonUnlocked[index] ) {
			dragonUnlocked[index] = true;
			SaveData ();
		}
	}
	
	internal int[] GetStaffOffered()
	{
		// Returns a copy, so callers can't change the stored counters.
		int[] origin = staffOffered;
		
		int length = origin.Length;
		
		int[] copy = new int[length];
		
		for (int i=0; i < length; i++) {
			copy[i] = origin[i];
		}
		
		return copy;
	}
	
	internal void AddOffer(GameEnum.StaffType s)
	{
		int index = (int) s;
		// Staff type 0 has no slot and is ignored, and type n is counted at index n-1.
		if (index > 0) {
			--index;
			staffOffered[index] ++;
			SaveData();
		}
	}
	
	// Level Mission Below ...
	
	internal const int MAX_MISSION_LEVEL = 71;
	
	private int missionLevel = 1;
	
	private bool[] levelMissionsCompleted = new bool[3];
	
	private bool[] levelMissionsClaimed = new bool[3];
	
	/// <summary>
	/// Indices 0 to 2 track the level missions. Index 3 is cleared only by ResetDragonMission.
	/// </summary>
	private int[] missionCounts = new int[4];
	
	public int MissionLevel {
		get {
			return missionLevel;
		}
		set {
			missionLevel = value;
			
			// The value is capped at 71 from above only, with no lower clamp.
			if (missionLevel > MAX_MISSION_LEVEL) {
				missionLevel = MAX_MISSION_LEVEL;
			}
		}
	}
	
	public string MissionLevelText {
		get {
			int levelToShow;
			
			// The capped level 71 is displayed as "Lv. 70".
			if (missionLevel == MAX_MISSION_LEVEL) {
				levelToShow = 70;
			} else {
				levelToShow = missionLevel;
			}
			return "Lv. " + levelToShow;
		}
	}
	
	public int GetMissionCount(int missionId)
	{
		return missionCounts[missionId];
	}
	
	public void SetMissionCount(int missionId, int count)
	{
		missionCounts[missionId] = count;
		SaveData();
	}
	
	public bool IsLevelMissionCompleted(int levelMissionId)
	{
		return levelMissionsCompleted[levelMissionId];
	}
	
	public bool IsLevelMissionClaimed(int levelMissionId) 
	{
		return levelMissionsClaimed[levelMissionId];
	}
	
	public void SetLevelMissionCompleted(int levelMissionId) 
	{
		levelMissionsCompleted[levelMissionId] = true;
		SaveData ();
	}
	
	public void SetLevelMissionClaimed(int levelMissionId) 
	{
		levelMissionsClaimed[levelMissionId] = true;
	}
	
	private void ResetLevelMission()
	{
		// Clears the three missions and the first three counters, leaving counter 3 untouched.
		for (int i=0; i < levelMissionsCompleted.Length; i++) {
			levelMissionsCompleted[i] = false;
			levelMissionsClaimed[i] = false;
			missionCounts[i] = 0;
		}
	}
	
	public void ResetDragonMission()
	{
		missionCounts[3] = 0;
	}
	
	public void NextMissionLevel() 
	{
		// The setter's cap keeps the level at 71, but the missions are still reset.
		MissionLevel ++;
		
		ResetLevelMission();
		
		SaveData ();
	}
	
	// Costume Code
	private bool[] costumeUnlocked;
	
	private GameEnum.CostumeType costumeType;
	
	public GameEnum.CostumeType GetCostumeType()
	{
		return costumeType;
	}
	
	public bool HasCostume(GameEnum.CostumeType type)
	{
		return costumeUnlocked[(int)type];
	}
	
	public void SetCostumeType(GameEnum.CostumeType type)
	{
		// A locked costume is ignored, and SetDragonAccType treats a locked accessory the same
		// way.
		if (costumeUnlocked[(int)type]) {
			costumeType = type;
			
			SaveData ();
		}
	}
	
	public void UnlockCostume(GameEnum.CostumeType type)
	{
		costumeUnlocked[(int)type] = true;
		
		SaveData ();
	}
	
	// DragonAcc Code
	
	private bool[] dragonAccUnlocked;
	
	private GameEnum.DragonAccType dragonAccType;
	
	public GameEnum.DragonAccType GetDragonAccType()
	{
		return dragonAccType;
	}
	
	public bool HasDragonAcc(GameEnum.DragonAccType type)
	{
		return dragonAccUnlocked[(int)type];
	}
	
	public void SetDragonAccType(GameEnum.DragonAccType type)
	{
		if (dragonAccUnlocked[(int)type]) {
			dragonAccType = type;
			
			SaveData ();
		}
	}
	
	public void UnlockDragonAcc(GameEnum.DragonAccType type)
	{
		dragonAccUnlocked[(int)type] = true;
		
		SaveData ();
	}

}
