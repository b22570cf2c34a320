public class SkillBuildOneLighthouse : SkillBuildLighthouse
{
    override protected void OnUse (UnityEngine.Vector3 pos)
    {    
        string pre = prefabPath;
        if (!string.IsNullOrEmpty(pre))
        {
		    float pitch = UnityEngine.Random.Range(0.8f, 1.2f);

            // Play on the local machine
            PlayBuildSound(pos, pitch);

            // Play this sound on all other players
            tno.Send("PlayBuildSound", TNet.Target.Others, pos, pitch);
    
            // Instantiate the lighthouses everywhere
            GameBuilding.Create(prefabPath, pos, UnityEngine.Random.Range(0f, 360f), placeRadius, 1f, mUnit.factionID, 0f);
        }

        if (mUnit == MyPlayer.myShip)
        {
            MyPlayer.RemoveItem(item);
            MyPlayer.saveNeeded = true;
            MyPlayer.Sync();
        }
    }
}
