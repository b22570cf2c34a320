/*
 * Adds no behaviour of its own beyond Quest.
 */
using UnityEngine;
using TNet;

public class QuestTrade : Quest
{
}
