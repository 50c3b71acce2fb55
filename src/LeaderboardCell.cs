/*
 * Fills one leaderboard row's labels; the rank arrives zero-based, so rank 0 is shown as 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardCell : MonoBehaviour
{
    public Text rankLabel;
    public Text nameLabel;
    public Text pointsLabel;

    public void Init(int rank, string alias, int points)
    {
        this.rankLabel.text = (rank + 1).ToString();
        this.nameLabel.text = alias;
        this.pointsLabel.text = points.ToString();
    }
}
