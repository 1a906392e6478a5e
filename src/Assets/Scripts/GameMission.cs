using UnityEngine;

// Mission class that holds all the data of a mission
class GameMission
{
    public readonly GameEnum.ChallengeType missionType;
    public readonly int missionCount;
    public readonly GameEnum.ChallengeItem rewardType; // Reward given when the mission is completed
    public readonly int rewardCount;
    public readonly bool isCumulative; // A non cumulative mission needs to be finished in one run

    public readonly bool costCoin; // The missions can unlocked either by cost coin or diamond
    public readonly int cost;

    public GameMission(GameEnum.ChallengeType type, int count, 
                       GameEnum.ChallengeItem item, int itemCount,
                       bool cumulative, bool unlockUsingCoin, int unlockCost)
    {
        missionType = type;
        missionCount = count;
        rewardType = item;
        rewardCount = itemCount;
        
		// These types ignore the argument and are always cumulative. SUPER_TAKO and TAKO_JUMP are
		// forced only above 5: TAKO_JUMP with count 6 is cumulative, with count 5 it uses the
		// argument.
		if ( type == GameEnum.ChallengeType.COLLECT_EGG 
		    || type == GameEnum.ChallengeType.YAK_RIDE
		    || (type == GameEnum.ChallengeType.SUPER_TAKO && missionCount > 5) 
		    || (type == GameEnum.ChallengeType.TAKO_JUMP && missionCount > 5) )
		{
			isCumulative = true;
		}
		else
		{
			isCumulative = cumulative;
		}
        costCoin = unlockUsingCoin;
        cost = unlockCost;
    }
}
