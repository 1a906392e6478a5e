/*
 * Holds the player's saved progress as public fields serialized to XML under a root element named
 * Personal. The parameterless constructor, which XmlSerializer requires, passes new-game defaults
 * to the full constructor, which assigns each argument to its field. Fields absent from a loaded
 * document keep those defaults.
 */
using System;
using System.Xml.Serialization;

[XmlRoot("Personal")]
public class PersonalData {
    public long bestScore;
    public int coins;
    public bool finishTut;
    public int diamonds;
    public int dragonEggs;
    public int part02;
    public int part03;
    public int part04;
    public int part05;
    public int[] staffOffered;
    public bool[] staffUnlocked;
    public GameEnum.StaffType staffType;
    public int[] boostItems;

    public bool likeFB;
    public bool followTwitter;
    public bool rateUs;

    public bool coinX2Forever;

    /// <summary>
    /// Stored as DateTime ticks. lastDay holds DateTime.Day, the day of the month (1–31), and by
    /// default both are set to the moment of creation.
    /// </summary>
    public long lastTicks;
    public int lastDay;

    public GameEnum.ChallengeItem challengeType;

    public int itemCollected;
    public int targetItemCollected;
    public bool challengeCompleted;

    public bool dailyRewardClaimed;
    public GameEnum.ChallengeItem dailyRewardType;
    public int dailyRewardCount;

    public int nSuperTakos;
    public int nYakRides;

    public bool[] dragonUnlocked;
    public GameEnum.DragonType dragonType;

    public bool oneTimeBonus;
    public int laterLeft;

    public string leaderboardName;

    public int missionLevel;
    public bool[] levelMissionsCompleted;
    public bool[] levelMissionsClaimed;
    public int[] missionCounts;

    public bool[] costumeUnlocked;
    public GameEnum.CostumeType costumeType;

    public bool[] dragonAccUnlocked;
    public GameEnum.DragonAccType dragonAccType;

    public int[] upgradeLevels;

    /// <summary>
    /// Only the first staff, dragon, costume and dragon accessory start unlocked, in arrays of 11,
    /// 12, 6 and 3 entries. staffOffered has 9 zeros; boostItems, missionCounts and upgradeLevels
    /// have 4 each; both mission flag arrays have 3. laterLeft starts at 2, leaderboardName is
    /// null, the challenge is DRAGON_EGG with target 0, and the daily reward is MAGNET. Arguments
    /// follow the parameter order, not the field order.
    /// </summary>
    public PersonalData() : this(0, 0, false, 0, 0, 0, 0, 0, 0, new bool[] { true, false, false, false, false, false, false, false, false, false, false },
        GameEnum.StaffType.LEVEL1, new int[4], false,
        false, false, false, DateTime.Now.Ticks, DateTime.Now.Day,
        GameEnum.ChallengeItem.DRAGON_EGG, 0, 0, false,
        0, 0, new bool[] { true, false, false, false, false, false, false, false, false, false, false, false },
        GameEnum.DragonType.DRAGON0,
        new int[9], false, 2, null, GameEnum.ChallengeItem.MAGNET, 0, false,
        0, new bool[3], new bool[3], new int[4], new bool[] { true, false, false, false, false, false },
        GameEnum.CostumeType.NORMAL,
        new bool[] { true, false, false },
        GameEnum.DragonAccType.NONE,
        new int[4]) {
    }

    /// <summary>
    /// Arrays are assigned by reference, not copied, so the caller's array and this object share
    /// it. Parameter order differs from field order: staffOffered comes after dragonType, and
    /// dailyRewardType comes before the count and claimed flag. Check positions when adding a
    /// field.
    /// </summary>
    public PersonalData(long score, int coins, bool tutorial, int diamonds, int dragonEggs, int part02, int part03, int part04, int part05,
        bool[] staffUnlocked, GameEnum.StaffType staffType, int[] boostItems, bool coinX2Forever,
        bool likeFB, bool followTwitter, bool rateUs,
        long lastTicks, int lastDay, GameEnum.ChallengeItem challengeType,
        int itemCollected, int targetItemCollected, bool challengeCompleted,
        int nSuperTakos, int nYakRides,
        bool[] dragonUnlocked, GameEnum.DragonType dragonType,
        int[] staffOffered, bool oneTimeBonus, int laterLeft, string leaderboardName,
        GameEnum.ChallengeItem dailyRewardType,
        int dailyRewardCount, bool dailyRewardClaimed, int missionLevel,
        bool[] levelMissionsCompleted, bool[] levelMissionsClaimed, int[] missionCounts,
        bool[] costumeUnlocked, GameEnum.CostumeType costumeType,
        bool[] dragonAccUnlocked, GameEnum.DragonAccType dragonAccType,
        int[] upgradeLevels) {
        this.bestScore = score;
        this.coins = coins;
        this.finishTut = tutorial;
        this.diamonds = diamonds;
        this.dragonEggs = dragonEggs;
        this.part02 = part02;
        this.part03 = part03;
        this.part04 = part04;
        this.part05 = part05;
        this.staffUnlocked = staffUnlocked;
        this.staffType = staffType;
        this.boostItems = boostItems;

        this.likeFB = likeFB;
        this.followTwitter = followTwitter;
        this.rateUs = rateUs;

        this.coinX2Forever = coinX2Forever;

        this.lastTicks = lastTicks;
        this.lastDay = lastDay;

        this.challengeType = challengeType;
        this.itemCollected = itemCollected;
        this.targetItemCollected = targetItemCollected;
        this.challengeCompleted = challengeCompleted;

        this.nSuperTakos = nSuperTakos;
        this.nYakRides = nYakRides;

        this.dragonUnlocked = dragonUnlocked;
        this.dragonType = dragonType;

        this.staffOffered = staffOffered;
        this.oneTimeBonus = oneTimeBonus;
        this.laterLeft = laterLeft;

        this.leaderboardName = leaderboardName;

        this.dailyRewardType = dailyRewardType;
        this.dailyRewardCount = dailyRewardCount;
        this.dailyRewardClaimed = dailyRewardClaimed;

        this.missionLevel = missionLevel;
        this.levelMissionsCompleted = levelMissionsCompleted;
        this.levelMissionsClaimed = levelMissionsClaimed;
        this.missionCounts = missionCounts;

        this.costumeUnlocked = costumeUnlocked;
        this.costumeType = costumeType;

        this.dragonAccUnlocked = dragonAccUnlocked;
        this.dragonAccType = dragonAccType;

        this.upgradeLevels = upgradeLevels;
    }
}
