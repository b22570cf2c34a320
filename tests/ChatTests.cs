using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// J29-J31: chat, admin commands and observer mode. The other players come from `join NAME`: what they are sent is
/// printed as "to NAME: ..."; what they type into their chat is the `say NAME: TEXT` line.
/// </summary>

public class ChatTests
{
	/// <summary>
	/// Slash, then the command typed into the chat (as the player opens the chat with the '/' key).
	/// </summary>

	static string Cmd (string text) { return "key Slash\nwait 0.1\ntype " + text + "\n"; }

	[Fact]
	public void ChatMessagesRepliesIgnoreListAndZoneLinks ()
	{
		string data = Play.NewData();
		string screen = Play.Run(Play.Zone + Play.Instance("Questing | Trading") + "join Carol\nclick UI Root/HUD/Instance\n" +
			"click UI Root/Dialog/Window/Accept\nwait 3\nsay Carol: /invite Alice\nclick-link 2 UI Root/HUD/Chat/Message\nwait 3\njoin Bob\n" +
			"click UI Root/HUD/Chat/Input\ntype hello all\n" + Cmd("g hi world") + Cmd("t team plan") + Cmd("gt all of us") +
			Cmd("pm Bob: a secret") + "show UI Root/HUD/Chat\nsay Bob: hi\nsay Bob: /g hi all\nsay Bob: /t our plan\n" +
			"say Bob: /pm Alice: psst\nkey R\nwait 0.1\ntype thanks\n" + Cmd("r once more") + "show UI Root/HUD/Chat\n" +
			Cmd("ignore Bob") + "say Bob: unseen\nshow UI Root/HUD/Chat\n", data);

		// Carol's invite took the player back to Carol's private region, where Bob joined
		Assert.Contains("to Carol: Alice joined the channel", screen);
		// A private region's channel number has at least five digits and no leading zero, so it is
		// 10000 or above. The last /who in ChatCommandsAndUnknownOnes relies on the same bound.
		Assert.Matches("to Bob: joined channel [1-9]\\d{4,} ", screen);

		// Local, global, team and global team messages travel with their kind, private ones to Bob alone
		Assert.Contains("to Bob: OnChat 0 Alice 1 1 hello all", screen);
		Assert.Contains("to Bob: OnChat 2 Alice 1 1 hi world", screen);
		Assert.Contains("to Bob: OnChat 1 Alice 1 1 team plan", screen);
		Assert.Contains("to Bob: OnChat 3 Alice 1 1 all of us", screen);
		// The text after "Bob:" keeps its leading space, which gives the two spaces before "a
		// secret" here and in the HUD line.
		Assert.Contains("to Bob: OnChat 4 Alice 1 1  a secret", screen);
		Assert.DoesNotContain("to Carol: OnChat 4", screen);
		Assert.Contains("\"[Alice]: hello all\"", screen);
		Assert.Contains("\"[Global][Alice]: hi world\"", screen);
		Assert.Contains("\"[Team][Alice]: team plan\"", screen);
		Assert.Contains("\"[To Bob]:  a secret\"", screen);

		// Bob's messages arrive; R answers his private one, and so does /r
		Assert.Contains("\"[Bob]: hi\"", screen);
		Assert.Contains("\"[Global][Bob]: hi all\"", screen);
		Assert.Contains("\"[Team][Bob]: our plan\"", screen);
		Assert.Contains("\"[Private][Bob]: psst\"", screen);
		// A reply sent with the R key carries the same leading space as a /pm. The /r reply
		// checked next has a single space.
		Assert.Contains("to Bob: OnChat 4 Alice 1 1  thanks", screen);
		Assert.Contains("to Bob: OnChat 4 Alice 1 1 once more", screen);

		// Ignoring Bob is kept in the ignore list, and his messages no longer show
		Assert.Contains("\"Ignoring Bob\"", screen);
		// The file holds one name per line; Trim drops the line end.
		Assert.Equal("Bob", File.ReadAllText(Path.Combine(data, "ClientConfig/ignore.txt")).Trim());
		Assert.DoesNotContain("[Bob]: unseen", screen);

		// Next session: the list is loaded again; ignoring him once more takes him off it
		screen = Play.Run(Play.Zone + "join Bob\nsay Bob: still ignored\n" + Cmd("ignore Bob") + "say Bob: heard again\n" +
			"show UI Root/HUD/Chat\n", data);
		// Bob is hidden before any /ignore in this session, so the list was read from the saved
		// file.
		Assert.DoesNotContain("still ignored", screen);
		Assert.Contains("\"No longer ignoring Bob\"", screen);
		Assert.Contains("\"[Bob]: heard again\"", screen);
		string list = Path.Combine(data, "ClientConfig/ignore.txt");
		// The list file may be gone once it is empty, so a missing file counts as an empty list.
		Assert.DoesNotContain("Bob", File.Exists(list) ? File.ReadAllText(list) : "");
	}

	[Fact]
	public void ChatCommandsAndUnknownOnes ()
	{
		string screen = Play.Run(Play.Zone + Cmd("r nobody yet") + Cmd("foo bar") + Cmd("who") + Cmd("info") + Cmd("anon") +
			Cmd("beta") + Cmd("invite Bob") + Cmd("award2 Bob") + Cmd("admin") + Cmd("foo bar") + Cmd("pm no colon") +
			Cmd("obs x") + "show UI Root/HUD/Chat\n" + Cmd("duel Bob") + "wait 3\n" + Cmd("who") + "show UI Root/HUD/Chat\nwait 10\n" +
			Cmd("die") + "wait 1\n");

		// An unknown command is only answered for admins
		Assert.Equal(3, Regex.Matches(screen, "\"Invalid command\"").Count);

		Assert.Contains("\"Region #3: 1\"", screen);
		Assert.Contains("\"Alice (Fac1, 0)\"", screen);
		Assert.Contains("\"Anonymous: ON\"", screen);
		Assert.Contains("\"Beta opt-in: True\"", screen);
		Assert.Contains("\"Invite Error\"", screen);

		// A duel takes the player to a private instance; die sinks the ship (its whole health lost)
		Assert.Matches("HUD Alice: -\\d{3,}\n", screen);
		// Only the last "Region" line is read. It comes from the /who after the duel, once the
		// player is in the private instance.
		MatchCollection regions = Regex.Matches(screen, "\"Region #(\\d+): 1\"");
		Assert.True(int.Parse(regions[regions.Count - 1].Groups[1].Value) > 10000);
	}

	[Fact]
	public void AdminCommandsReachTheServer ()
	{
		string data = Play.NewData();
		string screen = Play.Run(Play.Zone + "join Bob\njoin Carol\njoin Dave\n" + Cmd("kick Bob") + Cmd("admin") + Cmd("admin Bob") +
			Cmd("admin Alice") + Cmd("info Alice") + Cmd("info Bob") + Cmd("who Bob") + "show UI Root/HUD/Chat\n" + Cmd("kick Bob") +
			Cmd("ban Carol") + Cmd("unban Carol") + Cmd("summon Dave") + Cmd("ad hear ye") + Cmd("pac admins only") + Cmd("log") +
			"show UI Root/HUD/Chat\n" + Cmd("goto 5") + "wait 3\n" + Cmd("delete 3") + "join Carol\n" + Cmd("rename Carol") +
			Cmd("rename Alice") + "wait 1\n", data);

		// Without admin rights, nothing reaches the server
		Assert.Single(Regex.Matches(screen, "Kicked Bob"));

		// Bob's client made his player object in the zone (a guest's, from his own machine): the commands find him
		const string bob = "2fc1c0beb992cd7096975cfebf9d5c3b";
		Assert.Contains("server: Added admin " + bob, screen);
		Assert.Contains("server: Added admin 0123456789abcdef0123456789abcdef", screen);
		Assert.Contains("\"Alice (127.0.0.1), Steam: Guest (0123456789abcdef0123456789abcdef)\"", screen);
		Assert.Contains("\"(G) 100, (W) 50, (S) 25, (P) 15\"", screen);
		Assert.Contains("\"Bob (127.0.0.1), Steam: Guest (" + bob + ")\"", screen);
		Assert.Contains("\"Bob (Fac1, 0)\"", screen);
		Assert.Contains("\"Kicking Bob (127.0.0.1)\"", screen);
		Assert.Contains("to Bob: disconnected (kicked by Alice)", screen);
		Assert.Contains("to Carol: disconnected (banned by Alice)", screen);
		Assert.Contains("server: Unbanned Carol", screen);
		Assert.Contains("server: [DEV] Summoning Dave to 3", screen);
		Assert.Contains("to Dave: Summon 3", screen);
		Assert.Contains("\"[Admin][Alice]: hear ye\"", screen);
		Assert.Contains("to Dave: OnChat 5 Alice 1 1 hear ye", screen);
		Assert.Contains("\"[Alice]: admins only\"", screen);
		Assert.Contains("server: Player 1: Alice in channel 3", screen);
		Assert.Contains("server: Player 4: Dave in channel 3", screen);
		Assert.Contains("server: Channel 3 deleted", screen);
		// After /goto 5 and /delete 3, Carol rejoins and lands in channel 5.
		Assert.Contains("to Carol: joined channel 5", screen);
		// /rename gives the named player a generated "WSS ..." name. That player's client is told
		// to rename itself and is then kicked.
		Assert.Matches("to Carol: RenameSelf WSS [A-Za-z ]+\nto Carol: Kick\n", screen);
		Assert.Matches("server: Alice is now called WSS [A-Za-z ]+\n", screen);
		// Renaming Alice herself (player 1) ends with her own disconnection under the new name.
		Assert.Matches("server: WSS [A-Za-z ]+ \\(1\\) disconnected", screen);
		string[] admins = File.ReadAllLines(Path.Combine(data, "ServerConfig/admin.txt"));
		// The ids appear in the file in the order of the /admin commands: Bob's first, then
		// Alice's own.
		Assert.Equal(new string[] { bob, "0123456789abcdef0123456789abcdef" }, admins);
		string bans = Path.Combine(data, "ServerConfig/ban.txt");
		// As with the ignore list, the ban file may not exist after the unban.
		Assert.DoesNotContain("Carol", File.Exists(bans) ? File.ReadAllText(bans) : "");
	}

	[Fact]
	public void ObserverFollowsTheChosenShip ()
	{
		string screen = Play.Run(Play.Zone + Cmd("observe") + "wait 2\nshow UI Root/HUD/Chat\nclick UI Root/HUD/Observer/Panel/Target\n" +
			"show UI Root/HUD/Observer/Panel/Target\nclick UI Root/HUD/Observer/Panel/Target/Jack Hawkins\nwait 10\n" +
			"show Camera Target\nshow Jack Hawkins/Camera Target\nshow UI Root/HUD/Observer/Panel/Label\n" +
			Cmd("observe") + "wait 1\nshow UI Root/HUD\n");

		Assert.Contains("\"Observer on\"", screen);
		// The target list offers a Random entry as well as the ships.
		Assert.Contains("UI Root/HUD/Observer/Panel/Target/Random (", screen);
		Assert.Contains("UI Root/HUD/Observer/Panel/Label (0, 0, 0) \"Jack Hawkins\"", screen);

		// The spectator camera has come to the chosen ship
		Match cam = Regex.Match(screen, @"\nCamera Target \((-?[\d.]+), [^,]+, (-?[\d.]+)\)");
		Match ship = Regex.Match(screen, @"\nJack Hawkins/Camera Target \((-?[\d.]+), [^,]+, (-?[\d.]+)\)");
		Assert.True(cam.Success && ship.Success);
		// Only x and z are compared, within 2 units; the patterns skip the height.
		Assert.InRange(Math.Abs(float.Parse(cam.Groups[1].Value) - float.Parse(ship.Groups[1].Value)), 0f, 2f);
		Assert.InRange(Math.Abs(float.Parse(cam.Groups[2].Value) - float.Parse(ship.Groups[2].Value)), 0f, 2f);

		// Observer mode off: the list hides
		Assert.Contains("\"Observer off\"", screen);
		// Only the output after the last "Observer off" is searched, because the panel was printed
		// earlier in the run.
		Assert.DoesNotContain("UI Root/HUD/Observer/Panel", screen.Substring(screen.LastIndexOf("Observer off")));
	}
}
