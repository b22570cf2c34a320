/*
 * Runs a long quest chain tied to a town of size 10. Advance walks stage from 0 to 7: accept the
 * quest in such a town, pay a fixed resource list, then deliver one, two, three and four units of
 * successive cargo resources. After that, a 600 second server timer must run out. Finally a
 * hostile ship named by the "Edimas" string is spawned at the farthest town with an empty dock.
 * Killing that ship completes the quest and unlocks Ship10.
 */
using UnityEngine;
using TNet;

public class QuestZPL : Quest
{
	static NamedInt[] mRes = null;

	/// <summary>
	/// The array is built once, on first access, and shared by every instance, so changing any
	/// entry affects all quests.
	/// </summary>
	static NamedInt[] requiredResources
	{ 
		get
		{
			if (mRes == null)
			{
				mRes = new NamedInt[] {
				new NamedInt("gold", 1000000),
				new NamedInt("wood", 10000),
				new NamedInt("stone", 5000),
				new NamedInt("powder", 3000),
				};
			}
			return mRes;
		}
	}
	
	/// <summary>
	/// At stage 7, the quest can only advance again once the spawned ship can no longer be found by
	/// name.
	/// </summary>
	public override bool canAdvance { get { return  stage < 7 || (stage == 7 && GameUnit.Find(target) == null); } }
	public override bool lostOnDeath { get { return false; } }

	public override string extraDescription
	{
		get
		{
			if (stage == 6)
			{
				int secs = secondsRemaining;
				if (secs == 0) return Localization.Format("ZPL Ready", source);
				return Localization.Format("ZPL Timed", source, secs);
			}
			else if (stage == 7)
			{
				return Localization.Format("Defeat X", Localization.Get("Edimas"));
			}
			return null;
		}
	}

	int secondsRemaining
	{
		get
		{
			if (stage == 6)
			{
				// serverTime is divided by 1000 to compare it with the stored "done" second. For
				// example, done 5600 with the current second at 5000 gives 600; any time past done
				// gives 0.
				long ticks = TNManager.serverTime / 1000;
				long done = item.quest.GetChild<long>("done", 0);
				if (ticks > done) return 0;
				return (int)(done - ticks);
			}
			return 0;
		}
	}

	protected override void OnInit ()
	{
		// Stage -1 marks a freshly received quest. It is set to 0 and announced once, so later
		// inits stay silent.
		if (stage == -1)
		{
			stage = 0;
			NGUITools.PlaySound(GameAudio.instance.questComplete);
			UIDialogWindow.Show(item.name, Localization.Get(GetType() + " Info"));
		}
	}

	/// <summary>
	/// While no source is set, any docked town of size 10 counts; once a source is chosen, only
	/// that town does.
	/// </summary>
	bool isInRightTown { get { return MyPlayer.dockedTown != null && MyPlayer.dockedTown.townSize == 10 && (string.IsNullOrEmpty(source) || MyPlayer.dockedTown.name == source); } }

	public override bool Advance ()
	{
		switch (stage)
		{
			case 0:
			{
				if (MyPlayer.dockedTown == null)
				{
					UIStatusBar.ShowLocalized("Must be docked");
				}
				else if (GameZone.challengeLevel < 12)
				{
					UIStatusBar.Show(Localization.Format("Requires CL", 36));
				}
				else if (MyPlayer.dockedTown.townSize < 10)
				{
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Get("ZPL0"));
				}
				else
				{
					string txt = GameTools.FormatResources(requiredResources);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL1", txt));
					// The source is fixed here, to the town where the quest was accepted, and
					// every later stage checks against it.
					source = MyPlayer.dockedTown.name;
					item.name = Localization.Get("ZPL Task");
					item.info = Localization.Format("ZPL Task 1", source, txt);
					stage = 1;
					return true;
				}
				break;
			}
			case 1:
			{
				// Resources are checked before location, so the status bar reports missing
				// resources first. SubtractResources runs only when both checks pass.
				if (!MyPlayer.HasRequiredResources(requiredResources))
				{
					string txt = GameTools.FormatResources(requiredResources);
					UIStatusBar.Show(Localization.Format("ZPL Task 1", source, txt));
				}
				else if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else if (MyPlayer.SubtractResources(requiredResources))
				{
					string res = "Res1";
					string raw = Localization.Get(res);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL2", raw));
					item.info = Localization.Format("ZPL Task 1", source, raw) + "\n\n" + Localization.Format("Found in", raw) + GameConfig.GetResourceClimates(res);
					stage = 2;
					return true;
				}
				break;
			}
			case 2:
			{
				// RemoveCargo is only evaluated when docked in the right town, so cargo is never
				// taken anywhere else. Stages 3 to 5 repeat this pattern with 2, 3 and 4 units.
				if (isInRightTown && !RemoveCargo("Res1", 1))
				{
					string raw = Localization.Get("Res1");
					UIStatusBar.Show(Localization.Format("ZPL Task 1", source, raw));
				}
				else if(!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else
				{
					string res = "Res19";
					string raw = Localization.Get(res);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL3", 2, raw));
					item.info = Localization.Format("ZPL Task 2", source, 2, raw) + "\n\n" + Localization.Format("Found in", raw) + GameConfig.GetResourceClimates(res);
					stage = 3;
					return true;
				}
				break;
			}
			case 3:
			{
				if (isInRightTown && !RemoveCargo("Res19", 2))
				{
					string raw = Localization.Get("Res19");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 2, raw));
				}
				else if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else
				{
					string res = "Res23";
					string raw = Localization.Get(res);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL4", 3, raw));
					item.info = Localization.Format("ZPL Task 2", source, 3, raw) + "\n\n" + Localization.Format("Found in", raw) + GameConfig.GetResourceClimates(res);
					stage = 4;
					return true;
				}
				break;
			}
			case 4:
			{
				if (isInRightTown && !RemoveCargo("Res23", 3))
				{
					string raw = Localization.Get("Res23");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 3, raw));
				}
				else if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else
				{
					string res = "Res16";
					string raw = Localization.Get(res);
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL5", 4, raw));
					item.info = Localization.Format("ZPL Task 2", source, 4, raw) + "\n\n" + Localization.Format("Found in", raw) + GameConfig.GetResourceClimates(res);
					stage = 5;
					return true;
				}
				break;
			}
			case 5:
			{
				if (isInRightTown && !RemoveCargo("Res16", 4))
				{
					string raw = Localization.Get("Res16");
					UIStatusBar.Show(Localization.Format("ZPL Task 2", source, 4, raw));
				}
				else if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else
				{
					UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Get("ZPL6"));
					item.info = string.Empty;
					// The timer's end is stored in the quest data as the current server second
					// plus 600, and secondsRemaining reads it back.
					item.quest.SetChild("done", (TNManager.serverTime / 1000 + 600));
					stage = 6;
					return true;
				}
				break;
			}
			case 6: case 7:
			{
				// While the spawned ship still exists at stage 7, the call does nothing and
				// returns false.
				if (stage == 7 && GameUnit.Find(target) != null) break;

				int sec = secondsRemaining;
				if (sec > 0)
				{
					UIStatusBar.Show(Localization.Format("ZPL Timed", source, sec));
				}
				else if (!isInRightTown)
				{
					UIStatusBar.Show(Localization.Format("ZPL Town", source));
				}
				else
				{
					GameTown best = null;
					// Starting at float.MinValue and keeping the larger distance picks the town
					// farthest from the player that has no ships in its dock, excluding the town
					// the player is docked at.
					float dist = float.MinValue;
					Vector3 pos = MyPlayer.myShip.position;

					for (int i = 0; i < GameTown.list.size; ++i)
					{
						GameTown town = GameTown.list[i];

						if (town != null && town != MyPlayer.dockedTown)
						{
							if (town.dock.shipCount == 0)
							{
								float d = GameTools.GetFlatSqrDistance(pos, town.position);
								if (dist < d) { dist = d; best = town; }
							}
						}
					}

					if (best == null)
					{
						Debug.LogError("Action not possible right now. Try again in a minute.");
						return false;
					}
					else
					{
						DataNode data = GameConfig.GetShipData("Ship10");

						if (data == null)
						{
							Debug.LogError("Ship10 was not found in the config");
							return false;
						}

						UIDialogWindow.Show(Localization.Get("QuestZPL"), Localization.Format("ZPL7", best.name));
						// The town and every building in its proximity switch to faction 0, the
						// same faction the ship is created with.
						best.ChangeFaction(0);

						for (int i = 0; i < GameBuilding.list.size; ++i)
						{
							GameBuilding bld = GameBuilding.list[i];

							if (best.InProximityTo(bld))
							{
								bld.ChangeFaction(0);
							}
						}

						string unitName = Localization.Get("Edimas");

						// target now holds the ship's name, which canAdvance and the stage 7 guard
						// look up with Find.
						target = unitName;

						float captainHP = GameConfig.Get<float>("captainHP", 4f);
						float captainDPS = GameConfig.Get<float>("captainDPS", 1.25f);

						// The level is at least 12. HP and DPS are the configured captain values
						// times 2.5 and 1.2, so the defaults of 4 and 1.25 become 10 and 1.5.
						GameShip.Create(unitName, data, 0,
							best.respawnPos, best.respawnAngle, Mathf.Max(12, GameZone.challengeLevel), captainHP * 2.5f, captainDPS * 1.2f, 1);

						stage = 7;
						MyPlayer.target = best;
						return true;
					}
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Works in two passes. The first sums the stat over all cargo slots and returns false,
	/// changing nothing, if the total is short. The second takes from slots in order and removes a
	/// slot entirely once its amount is used up. Example: needing 3, with slots holding 2 then 5,
	/// removes the first slot, leaves needed at 1, and sets the second slot to 4.
	/// </summary>
	static bool RemoveCargo (string resName, int needed)
	{
		int slots = MyPlayer.cargoSlots;
		DataNode data = MyPlayer.equipment;

		int total = 0;

		for (int i = 0; i < slots; ++i)
		{
			PlayerItem pi = data.GetChild<PlayerItem>("Cargo" + i);
			if (pi == null) continue;
			total += pi.GetStat(resName, 0);
		}

		if (total < needed) return false;

		for (int i = 0; i < slots; ++i)
		{
			PlayerItem pi = data.GetChild<PlayerItem>("Cargo" + i);
			if (pi == null) continue;
			int val = pi.GetStat(resName, 0);
			if (val == 0) continue;

			if (val > needed)
			{
				pi.SetStat(resName, val - needed);
				break;
			}

			data.RemoveChild("Cargo" + i);
			needed -= val;
			if (needed < 1) break;
		}
		return true;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();
		GameUnit.onKill += OnKill;
	}

	protected override void OnDisable ()
	{
		base.OnDisable();
		GameUnit.onKill -= OnKill;
	}

	void OnKill (GameUnit unit)
	{
		// Completes successfully when the unit held in mTargetUnit dies, and only on the owning
		// client.
		if (unit != null && mTargetUnit == unit && tno.isMine)
		{
			Complete(true);
		}
	}

	protected override void OnComplete (bool success)
	{
		base.OnComplete(success);

		// Ship10 is unlocked only on success, after the base completion has run.
		if (success)
		{
			UIStatusBar.ShowLocalized("ZPL Finished");
			MyPlayer.Unlock("Ship10");
		}
	}
}
