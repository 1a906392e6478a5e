/*
 * Holds a read-only leaderboard: the player's own rank and a list of users with rank, name, score
 * and profile picture URL. Both types have internal constructors and private setters, so only this
 * assembly creates them and nothing changes them after construction except through the list
 * itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class FBLeaderboard {

	internal FBLeaderboard(int myRank, List<User> scores) {
		this.MyRank = myRank;
		this.Scores = scores;
	}
	
    public int MyRank { get; private set; }

    public List<User> Scores { get; private set; }

    public class User {
        internal User(int rank, string name, long score, string profilePictureURL) {
			this.Rank = rank;
			this.Name = name;
			this.Score = score;
			this.ProfilePictureURL = profilePictureURL;
        }

        public int Rank { get; private set; }

        public string Name { get; private set; }

        public long Score { get; private set; }

        public string ProfilePictureURL { get; private set; }
    }
}
