/*
 * Shared enumerations for challenges, coins, costumes, dragons, game-over causes, game states,
 * worlds, power-ups, seasons and staffs, used as a common vocabulary across scripts.
 */
namespace GameEnum {
	public enum ChallengeItem {
		DRAGON_EGG,
		MAGNET,
		COIN_X2,
		DOUBLE_JUMP,
		BARRIER,
		DIAMOND,
		DRAGON1,
		DRAGON2,
		DRAGON3,
		DRAGON_EGG0,
		DRAGON_EGG1,
		DRAGON_EGG2,
		DRAGON_EGG3,
		DRAGON_OP0,
		DRAGON_OP1,
		DRAGON_OP2,
		DRAGON_OP3
	}

	public enum ChallengeType {
		RUN,
		COLLECT_COIN,
		COLLECT_EGG,
		TAKO_JUMP,
		SUPER_TAKO,
		YAK_RIDE
	}

	public enum CoinType {
		GOLD,
		SILVER,
		BRONZE
	}

	public enum CostumeType {
		NORMAL,
		ELF,
		SANTA,
		NEW_YEAR,
		IMLEK,
		BIRTHDAY
	}

	public enum DragonAccType {
		NONE,
		BIRTHDAY_HAT,
		BUNNY_BAND
	}

	public enum DragonType {
		DRAGON0,
		DRAGON1,
		DRAGON2,
		DRAGON3,
		DRAGON_EGG0,
		DRAGON_EGG1,
		DRAGON_EGG2,
		DRAGON_EGG3,
		DRAGON_OP0,
		DRAGON_OP1,
		DRAGON_OP2,
		DRAGON_OP3
	}

	public enum GameOverType {
		FALL_DOWN,
		BURNT,
		TREE_CRASH,
		WALL_CRASH,
		YAK_CRASH,
		FALL_FRONT,
		FALL_CANDY,
		UNKNOWN
	}

	/// <summary>
	/// YakController checks for YAK_RIDE to decide whether yak collisions should end or crash the
	/// ride.
	/// </summary>
	public enum GameState {
		MAIN_MENU,
		TUTORIAL,
		ENTER_NORMAL,
		NORMAL,
		FLY_POSE,
		FLY,
		CATCH_DRAGON,
		TAKO_JUMP,
		YAK_RIDE,
		FLAP,
		JJD,
		GAME_OVER
	}

	/// <summary>
	/// PseudoSkybox sizes its texture arrays by this enum's member count and builds resource names
	/// from each member's ToString, so renaming a member changes which skybox files load.
	/// </summary>
	public enum GameWorld {
		Normal,
		Candy,
		Ruins,
		Valentine
	}

	public enum PowerUp {
		MAGNET,
		COIN_X2,
		DOUBLE_JUMP,
		BARRIER,
		NONE
	}

	public enum SeasonType {
		SUMMER,
		WINTER
	}

	public enum StaffType {
		LEVEL1,
		LEVEL2,
		LEVEL3,
		BARBAR,
		KING,
		XMAS_TREE,
		GRINNINGDRAGON_STAFF,
		LEVEL4,
		LEVEL5,
		GOAT,
		BIRTHDAY
	}
}
