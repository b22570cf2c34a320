/*
 * Tower-building skill whose strength rises with zone challenge level; at top strength it shows
 * the siege icon and counts toward lighthouse quests.
 */
using UnityEngine;

public class SkillBuildSiege : SkillBuildTower
{
    protected override int idealStrength
    {
        get
        {
            int cl = GameZone.challengeLevel;
            // Below 2 gives 1, below 5 gives 2, below 12 gives 3; level 12 or more gives 4.
            if (cl < 2) return 1;
            if (cl < 5) return 2;
            if (cl < 12) return 3;
            return 4;
        }
    }

    public override string skillIcon { get { return idealStrength == 4 ? "Skill - Siege" : "Skill - Tower"; } }

    protected override void OnUse(Vector3 pos)
    {
        // Returns before building when the local player has no ship.
        if (MyPlayer.myShip == null) return;
        base.OnUse(pos);

        if (idealStrength == 4)
        {
            // Siege towers count towards lighthouse quests
            QuestLighthouse[] quests = MyPlayer.myShip.GetComponents<QuestLighthouse>();
            if (quests != null && quests.Length > 0)
            {
                for (int i = 0; i < quests.Length; ++i)
                {
                    if (quests[i].IsClose(pos))
                    {
                        quests[i].Complete(true);
                        return;
                    }
                }
                quests[0].Complete(false);
            }
        }
    }
}
