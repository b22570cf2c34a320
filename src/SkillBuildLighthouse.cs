/*
 * Build skill for a lighthouse with fixed placement sizes, a zone-scaled wood and stone cost, a
 * spacing rule against other lighthouses, and quest completion on use.
 */
using UnityEngine;

public class SkillBuildLighthouse : SkillBuildStructure
{
    public override string skillIcon { get { return "Skill - Lighthouse"; } }
    public override string prefabPath { get { return "Prefabs/Lighthouse"; } }
    public override float targetRadius { get { return 2f; } }
    public override float placeRadius { get { return 1f; } }
    public override float minHeight { get { return -0.5f; } }

    NamedInt[] reqRes;

    public override NamedInt[] baseResources
    {
        get
        {
            // Built once and cached, so the multiplier at first access fixes the cost; a
            // multiplier of 1.5 gives 30 wood and 30 stone.
            if (reqRes == null) reqRes = new NamedInt[]
            { 
                new NamedInt("wood", Mathf.RoundToInt(GameZone.costMultiplier * 20f)),
                new NamedInt("stone", Mathf.RoundToInt(GameZone.costMultiplier * 20f)),
            };
            return reqRes;
        }
    }

    protected override string OnUpdateTarget(GameTarget target)
    {
        // Any error from the base placement checks is returned first.
        string err = base.OnUpdateTarget(target);
        if (!string.IsNullOrEmpty(err)) return err;

        Vector3 pos = target.position;
        // Squared distance avoids square roots; another lighthouse within 30 units rejects the
        // target.
        float sqrDist = 30f * 30f;

        for (int i = 0; i < GameBuilding.list.size; ++i)
        {
            GameBuilding gb = GameBuilding.list[i];

            if (gb is Lighthouse && Vector3.SqrMagnitude(pos - gb.position) < sqrDist)
            {
                target.color = Color.red;
                return "Too close 2";
            }
        }

        for (int i = 0; i < GameTown.list.size; ++i)
        {
            GameTown gt = GameTown.list[i];
            // Within 10 units of a town (squared 100), show the lighthouse tip and stop scanning;
            // this never blocks placement.
            if ((gt.position - pos).sqrMagnitude < 100) { UIProTip.Show((int)GameProtips.AllTips.Lighthouse, null, 0); break; }
        }

        return null;
    }

    protected override void OnUse(Vector3 pos)
    {
        base.OnUse(pos);
        if (MyPlayer.myShip == null) return;

        // Complete the lighthouse quest whose location is close to the built lighthouse.
        QuestLighthouse[] quests = MyPlayer.myShip.GetComponents<QuestLighthouse>();
        // The first quest close to the build site completes as a success; if none is close, the
        // first quest completes with false.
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
