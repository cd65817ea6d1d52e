/*
 * Connects the game over UDP to a lobby and then to one game server, and mirrors the other players
 * locally. A background thread receives datagrams and queues them in lastMessages. Update, on the
 * main thread, drains that queue under its lock and dispatches each message by its first line: the
 * server list, the assigned player ID, minigame state, or player updates. ProcessMessage parses
 * player updates with the shared scanner into PlayerPacket entries that spawn and move remote
 * characters, vehicles and weapons. While connected, postUpdate sends this player's own state
 * about every 0.07 seconds, in a colon-separated field order that mirrors what ProcessMessage
 * reads. ReceiveUDP must run first to fetch the server list, because ConnectToServer takes its
 * address from mServers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Globalization;

public class Networker : MonoBehaviour {
	
	/// <summary>
	/// The receive thread blocks on client; the socket is swapped between the lobby and a game
	/// server, and the old thread is aborted first.
	/// </summary>
	private Thread receiveThread;
	private UdpClient client;
	/// <summary>
	/// The receive thread writes lastMessage, lastMessages, hasMessage and Disconnected, and Update
	/// reads them on the main thread.
	/// </summary>
	public static string lastMessage = string.Empty;
	public static List<string> lastMessages = new List<string>();
	public static float lastMessageTime = 0;
	public static bool hasMessage = false;
	/// <summary>
	/// This is the highest Update message number accepted so far. It is used to drop updates that
	/// arrive out of order.
	/// </summary>
	public static int oldMessageID = -1;
	/// <summary>
	/// When this is set while Connected is true, Update first clears Connected and only tells Main
	/// on the following frame.
	/// </summary>
	public static bool Disconnected = false;
	public static bool Connected = false;
	public static bool synReceived = false;
	private int ServerSize;
	/// <summary>
	/// The server assigns this ID in its "Connected" reply, and postUpdate sends it as the second
	/// line of every update.
	/// </summary>
	public static int PlayerID = 0;

	/// <summary>
	/// This separates the fields inside one player packet, while '\n' separates the lines of a
	/// message.
	/// </summary>
	private const char ender = ':';

	public static Main mMain;
	public string LobbyAddress = "203.0.113.10";
	public int LobbyPort = 25810;

	/// <summary>
	/// This is the local mirror of one remote player. It is kept across updates so that objects are
	/// built once and then moved.
	/// </summary>
	public class PlayerPacket
	{
		public Player player;
		public int ChatID;
		public string Name = string.Empty;
		public int VehicleID = -1;
		public Vehicle vehicle;
		public bool wasInVehicle;
		public bool disabledColliders;
		public Name vname;
		public Name pname;
		/// <summary>
		/// This holds the Time.time of the last packet for this player. Update destroys the
		/// player's objects once it is more than 4 seconds old.
		/// </summary>
		public float lastUpdate;
		/// <summary>
		/// A value of -1 means no colour has been applied yet, so the first valid colour index
		/// always gets painted.
		/// </summary>
		public int Color1 = -1;
		public int Color2 = -1;
	}

	/// <summary>
	/// Entries are keyed by the server's player ID and are never removed here. A timed-out entry
	/// keeps its slot and is rebuilt when that ID reports again.
	/// </summary>
	public static Dictionary<int, PlayerPacket> PlayerList = new Dictionary<int, PlayerPacket>();

	/// <summary>
	/// Size stays the text the lobby sent, and is parsed again wherever a number is needed.
	/// </summary>
	public class Servers
	{
		public string IP;
		public int Port;
		public string Size;
	}
	public Servers[] mServers;
	/// <summary>
	/// This is a zero-based index into mServers, chosen when a PlayerCount message is handled.
	/// </summary>
	public int BestServer;
	/// <summary>
	/// This is the Time.time of the last postUpdate, and it throttles sending to one update per
	/// 0.07 seconds.
	/// </summary>
	private float lastDt;

	/// <summary>
	/// The scanner reads fields in sequence from Data. The index advances by the number of fields
	/// read, and setData resets it to 0.
	/// </summary>
	public class customScanner
	{
		public string[] Data;
		public int index;

		/// <summary>
		/// The parse methods throw on text that is not a number, or when index passes the end of
		/// Data. Inside Update's try block such a message is simply dropped.
		/// </summary>
		public Vector3 nextVector3()
		{
			Vector3 vec = new Vector3(float.Parse(Data[index], CultureInfo.InvariantCulture), float.Parse(Data[index + 1], CultureInfo.InvariantCulture), float.Parse(Data[index + 2], CultureInfo.InvariantCulture));
			index += 3;
			return vec;
		}

		public Vector2 nextVector2()
		{
			Vector2 vec = new Vector2(float.Parse(Data[index], CultureInfo.InvariantCulture), float.Parse(Data[index + 1], CultureInfo.InvariantCulture));
			index += 2;
			return vec;
		}

		public int nextInt()
		{
			int value = int.Parse(Data[index], CultureInfo.InvariantCulture);
			index++;
			return value;
		}

		public float nextFloat()
		{
			float value = float.Parse(Data[index], CultureInfo.InvariantCulture);
			index++;
			return value;
		}

		public string nextString()
		{
			string val = Data[index];
			index++;
			return val;
		}

		public void setData(string[] v)
		{
			Data = v;
			index = 0;
		}
	}

	/// <summary>
	/// This single scanner is shared by every packet and is only used from ProcessMessage on the
	/// main thread. Each packet calls setData before it reads anything.
	/// </summary>
	public static customScanner scanner = new customScanner();

	// Use this for initialization
	void Start () {
		// Start sets this, so the Main component must sit on the same GameObject.
		mMain = GetComponent<Main>();
	}

	/// <summary>
	/// Aborting the thread and closing the socket stop the blocking Receive once the component is
	/// disabled.
	/// </summary>
	void OnDisable () {
		if (receiveThread != null)
		{
			if (receiveThread.IsAlive)
			{
				receiveThread.Abort();
			}
		}
		if (client != null)
		{
			client.Close();
		}
	}

	// Update is called once per frame
	void Update () {
		if (Disconnected)
		{
			if (!Connected)
			{
				mMain.Disconnected();
				Disconnected = false;
			}
			else
			{
				Connected = false;
				Debug.Log("Disconnected Crash: " + lastMessage);
			}
		}

		// The 0.07 s gate caps sending at about 14 updates per second, whatever the frame rate.
		if (Connected && Time.time - lastDt > 0.07f) {
			postUpdate ();
			lastDt = Time.time;
			// After Destroy takes effect, Unity's null check treats p.player as missing. The next
			// packet from that ID then builds a fresh character in ProcessMessage.
			foreach(int key in PlayerList.Keys)
			{
				PlayerPacket p = PlayerList[key];
				if (Time.time - p.lastUpdate > 4)
				{
					//Remove from Game because they havn't updated in a long time
					if (p.player != null)
					{
						GameObject.Destroy(p.player.gameObject);
					}
					if (p.vehicle != null)
					{
						GameObject.Destroy(p.vehicle.gameObject);
					}
				}
			}
		} 
		// Only the head of the queue is ever read and removed, and i counts up while Count
		// shrinks. A single frame therefore handles only part of the messages queued at its start;
		// the rest wait for later frames. The receive thread adds to the list under its lock, so the
		// list is read under the same lock.
		lock (lastMessages)
		for (int i = 0; i < lastMessages.Count; i++)
		{
			try
			{
				lastMessageTime = Time.time;
				if (lastMessages[0] == null)
				{//if this is not a message. Remove it
					lastMessages.RemoveAt(0);
					continue;
				}
				if (!lastMessages[0].Contains("\n"))
				{//if this is not a message. Remove it
					lastMessages.RemoveAt(0);
					continue;
				}
				string[] splitMessage = lastMessages[0].Split ('\n');//Split the Message Into its bits
				switch (splitMessage[0])
				{
				case "Update":
					// The update is accepted if its number has not gone back, or has fallen more
					// than 5000 below the last one, which lets a restarted counter through. For
					// example, last 12000 and new 3 is accepted, while last 100 and new 98 is
					// dropped.
					int MessageID = int.Parse(splitMessage[1]);
					if (MessageID >= oldMessageID ||  (oldMessageID - MessageID) > 5000)
					{
						oldMessageID = MessageID;
						if (splitMessage.Length > 2)
							ProcessMessage(splitMessage);
					}
					break;
				case "Derp":
					peebsinfallout = int.Parse(splitMessage[1]);
					peebsinderp = int.Parse(splitMessage[2]);
					int MinigameTime = int.Parse(splitMessage[3]);
					string[] numbers = splitMessage[4].Split(':');

					// For example, MinigameTime 40 gives nextMiniGames = 300 - 40 = 260.
					Main.nextMiniGames = (300- MinigameTime);
					int derpySpawn = int.Parse(numbers[0]);
					// Below 5 the player joins according to Main.derpynation: -1 calls JoinFallout
					// and -2 calls JoinDerpy. Above 250 the current counts are stored as the
					// baseline for the win check.
					if (MinigameTime < 5)//The MiniGame has started
					{
						if (Main.derpynation == -1)
						{
							mMain.JoinFallout();
						}
						else if(Main.derpynation == -2)
						{
							mMain.JoinDerpy(derpySpawn);
						}
					}
					else if (MinigameTime > 250)
					{
						joinPeebsinfallout = peebsinfallout;
						joinPeebsDerp = peebsinderp;
					}

					int number1 = int.Parse(numbers[1]);
					int number2 = int.Parse(numbers[2]);
					int number3 = int.Parse(numbers[3]);
					// The wiggles run only when all three numbers differ from the last ones
					// applied. A message that repeats any one of them is ignored here.
					if (Main.derpynation == 1 && number1 != lastWiggle1 && number2 != lastWiggle2 && number3 != lastWiggle3) 
					{
						mMain.mFallout.wiggle(number1);
						mMain.mFallout.wiggle(number2);
						mMain.mFallout.wiggle(number3);
						lastWiggle1 = number1;
						lastWiggle2 = number2;
						lastWiggle3 = number3;
						// A win needs the counter to have grown by at most one since the baseline
						// was stored above 250, and MinigameTime to be over 10.
						if (peebsinfallout-joinPeebsinfallout <= 1 && MinigameTime > 10)
						{
							//You won!
							mMain.EnterMessageServer("You won First place 10,000$");
							mMain.AddMoney(10000);
							Main.derpynation = 0;
							mMain.Respawn();
						}
					}
					else if (Main.derpynation == 2 && peebsinderp-joinPeebsDerp <= 1 && MinigameTime > 10)
					{
						//You won!
						mMain.EnterMessageServer("You won First place 10,000$");
						mMain.AddMoney(10000);
						Main.derpynation = 0;
						mMain.Respawn();
					}

					break;
				// This is the lobby's reply to "Query". Each line after the first is
				// "IP;Port;Size" for one server.
				case "PlayerCount":
					synReceived = true;
					int TotalServers = 0;
					// Ping is the time since Main.synTime, in milliseconds. For example, 0.045 s
					// of real time shows "45MS".
					mMain.Ping.text = string.Empty + (int)((Time.realtimeSinceStartup - Main.synTime) * 1000) + "MS";
					mMain.Dis.SetActive(false);
					mMain.ServerList.SetActive(true);
					mMain.Server.SetActive(true);

					// UI slot 0 is left alone. Slot n shows mServers[n-1].
					for (int scount = 1; scount < mMain.Servers.Length; scount++)
					{
						mMain.Servers[scount].SetActive(false);
					}
					mServers = new Networker.Servers[splitMessage.Length-1];
					mMain.serverCounter.text =  "Servers: " + mServers.Length;
					for (int scount = 1; scount < splitMessage.Length; scount++)
					{
						string[] Data = splitMessage[scount].Split(';');
						mServers[scount-1] = new Networker.Servers();
						mServers[scount-1].IP = Data[0];
						mServers[scount-1].Port = int.Parse(Data[1]);
						mServers[scount-1].Size = Data[2];
						int intSize = int.Parse(Data[2]);
						mMain.Servers[scount].SetActive(true);
						Text Count = mMain.Servers[scount].transform.FindChild("Count").GetComponent<Text>();
						Count.text = Data[2] + "/100";
						// A count under 150 is shown green and anything else red, even though the
						// label reads "/100".
						if (intSize < 150)
						{
							Count.color = Color.green;
						}
						else
						{
							Count.color = Color.red;
						}
						// TotalServers ends up as the sum of every server's Size, and is shown as
						// the total number of players.
						TotalServers += int.Parse(Data[2]);
						mMain.Servers[scount].transform.FindChild("Ping").GetComponent<Text>().text = mMain.Ping.text;
					}

					int count1 = 0;
					int index1 = -1; //Highest Under 100 player From this Server

					int count2 = 0;
					int index2 = -1; //Highest player From this Server

					int lowest = 200;
					int index3 = -1; //Lowest player From this Server
					// index1 finds the fullest server under 100, index2 the fullest overall, and
					// index3 the emptiest under the 200 starting value.
					for (int serverIndex = 0; serverIndex < mServers.Length; serverIndex++)
					{
						int value = int.Parse(mServers[serverIndex].Size);
						if (value > count2)
						{
							count2 = value;
							index2 = serverIndex;
						}
						if (value < 100 && value > count1)
						{
							index1 = serverIndex;
							count1 = value;
						}
						if (value < lowest)
						{
							lowest = value;
							index3 = serverIndex;
						}
					}

					// Sizes 120, 80 and 95 give index1 = 2, so "Freeroam Server 3" is recommended.
					// Sizes 130 and 110 leave index1 at -1, so the emptiest, index 1, is chosen.
					if (index1 != -1 && index1 < 100)
					{
						BestServer = index1;
					}
					else if (index1 == -1)
					{
						BestServer = index3;
					}
					else
					{
						BestServer = index2;
					}
					mMain.PlayerCount.text = mServers[BestServer].Size + "/100";
					mMain.RecServer.text = "Recommended Server (Freeroam Server " + (BestServer+1) + ")";
					mMain.AllPlayers.text = "Players: " + TotalServers;
					break;
				case "Connected":
					//set the Player ID
					if (!Connected)
					{
						// This reply carries the ID that the server gave this client. Both
						// branches store it.
						Connected = true;
						PlayerID = int.Parse(splitMessage[1]);
					}
					else
					{
						Connected = true;
						//SHOULD NEVER HAPPEN
						PlayerID = int.Parse(splitMessage[1]);
					}
					break;
				}

			}
			catch
			{
			}
			// This line also runs after the empty catch, so a message that fails to parse is
			// discarded instead of retried.
			lastMessages.RemoveAt(0);
		}
	}
	public void ProcessMessage(string[] splitMessage)
	{
		for (int currentID = 2; currentID < splitMessage.Length; currentID++)
		{
			string playerPacket = splitMessage[currentID];
			scanner.setData(playerPacket.Split(ender));
			int playerID = scanner.nextInt();
			//Player Name
			string mName = scanner.nextString();

			//ChatMessage
			string chatMessage = scanner.nextString();

			//Character
			int characterID = scanner.nextInt();
			int chatNumber = scanner.nextInt();
			// The character index is clamped into the prefab array. With 5 characters, 7 becomes 4
			// and -3 becomes 0.
			characterID = characterID > mMain.Characters.Length - 1 ? mMain.Characters.Length - 1: characterID;
			characterID = characterID < 0 ? 0 : characterID;

			int color1 = scanner.nextInt();
			int color2 = scanner.nextInt();
			// An out-of-range colour index becomes -1, and the painting code skips -1.
			if (!IsIndexIn(mMain.mColors, color1))
			{
				color1 = -1;
			}
			if (!IsIndexIn(mMain.mColors, color2))
			{
				color2 = -1;
			}
			PlayerPacket p = null;
			//is this a new player or is this player in the list. if its new add them
			if (!PlayerList.TryGetValue(playerID, out p))
			{
				p = new PlayerPacket();
				PlayerList.Add(playerID, p);
			}

			p.lastUpdate = Time.time;
			// The character and its name label are built only the first time, or again after a
			// timeout has destroyed them.
			if (p.player == null)
			{
				//Make them
				Transform newPlayer = Instantiate(mMain.Characters[characterID]);
				p.Name = mName;
				p.player = newPlayer.gameObject.GetComponent<Player>();
				p.pname = newPlayer.gameObject.AddComponent<Name>();
				p.pname.mName = mName;
				p.pname.Offset = 0.65f;
			}
			// A chat line is shown once for each new chat number, and only if its text is not
			// empty. Repeated packets carrying the same number add nothing.
			if (p.ChatID != chatNumber && !chatMessage.Equals(string.Empty))
			{
				p.ChatID = chatNumber;
				mMain.EnterMessage(p.Name, chatMessage);
			}

			p.lastUpdate = Time.time;
			//Are they in car
			int VehicleID = scanner.nextInt();
			// When the vehicle ID is out of range, the rest of this packet is skipped. The player
			// still exists and counts as updated.
			if (VehicleID != -1 && !IsIndexIn(mMain.Vehicles, VehicleID))
			{
				continue;
			}
			if (VehicleID != -1)
			{
				p.player.Riding = true;
				// A vehicle is rebuilt when none exists or when the ID has changed. The old
				// vehicle is destroyed after the player is unparented, so the player is not
				// destroyed with it.
				if (p.vehicle == null || p.VehicleID != VehicleID)
				{
					if (p.VehicleID != VehicleID && p.vehicle != null)
					{//Player is in the wrong vehicle. Destroy vehicle
						//Player is in wrong vehicle destroy and create a new one
						p.player.transform.parent = null;
						GameObject.Destroy(p.vehicle.gameObject);
					}
					p.VehicleID = VehicleID;
					Transform newCar = Instantiate(mMain.Vehicles[VehicleID]);
					p.vehicle = newCar.gameObject.GetComponent<Vehicle>();
					p.vehicle.mRigidbody.interpolation = RigidbodyInterpolation.None;
					p.vehicle.mRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
					p.vname = newCar.gameObject.AddComponent<Name>();
					if (p.vehicle.mCar != null)
					{
						// A colour is painted only when it is valid and differs from the one
						// stored, and only if the car model supports that many colours.
						if (color1 != -1 && color1 != p.Color1)
						{
							p.Color1 = color1;
							if (p.vehicle.mCar.Colors > 0)
							{
								p.vehicle.mCar.mRenderer.material.color = mMain.mColors[color1];
							}
						}
						if (color2 != -1 && color2 != p.Color2)
						{
							p.Color2 = color2;
							if (p.vehicle.mCar.Colors > 1)
							{
								p.vehicle.mCar.mRenderer.material.SetColor("_sColor", mMain.mColors[color2]);
							}
						}
					}
					p.vname.mName = p.Name;
					p.vname.Offset = 0.6f;
					// Each label is written through its mesh text when the mesh exists, and
					// through mName otherwise. Here the on-foot name is cleared and the vehicle
					// carries the name.
					if (p.pname.mMesh != null)
					{
						p.pname.mMesh.text = string.Empty;
					}
					else
					{
						p.pname.mName= string.Empty;
					}
					p.vname.enabled = true;

					p.player.gameObject.SetActive(false);
				}
				else if (!p.wasInVehicle)
				{//they should be riding in the car
					// This is the first packet after the player entered an existing vehicle, so
					// the character is hidden and the vehicle label shows the name.
					p.player.gameObject.SetActive(false);
					if (p.vname.mMesh != null){
						p.vname.mMesh.text = p.Name;
					}
					else{
						p.vname.mName = p.Name;
					}
				}

				string PassenegerOrDriver = scanner.nextString();

				// A "2" seats the player on the vehicle's Bike seat, once, while the player has no
				// parent. Then the player is parented to the bike with physics and collider off.
				if (PassenegerOrDriver.Equals("2"))
				{//he is passeneger
					if (p.player.transform.parent == null)//he is not a passeneger. teleport him to passeneger spot
					{
						p.player.ikActive = true;
						p.player.gameObject.SetActive(true);
						Bike bike = p.vehicle.GetComponent<Bike>();
						p.player.transform.position = bike.Seat.transform.position;
						p.player.transform.rotation = bike.Seat.transform.rotation;
						p.player.gameObject.SetActive(true);
						p.player.mBike = bike;
						p.player.GetComponent<CapsuleCollider>().enabled = false;
						p.player.GetComponent<Rigidbody>().isKinematic = true;
						p.disabledColliders = true;
						p.player.transform.parent = bike.transform;
						p.vname.mName = p.Name;
						p.vname.enabled = true;
						if (p.pname.mMesh != null){
							p.pname.mMesh.text = string.Empty;
						}
						else{
							p.pname.mName = string.Empty;
						}
					}
				}
				// Anything farther than Main.vis from this object is deactivated, but its state is
				// still written.
				p.vehicle.transform.position = scanner.nextVector3();
				if (Vector3.Distance(transform.position,p.vehicle.transform.position) > Main.vis)
				{
					p.vehicle.gameObject.SetActive(false);
				}
				else
				{
					p.vehicle.gameObject.SetActive(true);
				}
				// Rotation, velocity, angular velocity, input axis and torque axis follow, in the
				// order postUpdate writes them for a vehicle.
				p.vehicle.transform.eulerAngles = scanner.nextVector3();
				p.vehicle.mRigidbody.velocity = scanner.nextVector3();
				p.vehicle.mRigidbody.angularVelocity = scanner.nextVector3();
				p.vehicle.SetInputAxis(scanner.nextVector2());
				p.vehicle.SetTorqueAxis(scanner.nextVector2());
				p.wasInVehicle = true;
			}
			else
			{
				p.player.Riding = false;
				// When the player leaves a vehicle, their physics and collider come back on, they
				// are unparented, and the name moves back to the character.
				if (p.wasInVehicle)
				{
					p.player.ikActive = false;
					p.wasInVehicle = false;
					p.player.GetComponent<CapsuleCollider>().enabled = true;
					
					p.player.GetComponent<Rigidbody>().isKinematic = false;
					p.player.transform.parent = null;
					if (p.vname.mMesh != null){
						p.vname.mMesh.text = p.Name + "'s Vehicle";
					}
					else{
						p.vname.mName = p.Name + "'s Vehicle";
					}
					if (p.pname.mMesh != null){
						p.pname.mMesh.text = p.Name;
					}
					else{
						p.pname.mName = p.Name;
					}

				}
				if (scanner.nextString().Equals("1"))
				{
					p.player.hasWeapon = true;
				}
				else
				{
					p.player.hasWeapon = false;
				}
				// "1" means dead. Die or Alive is called only when the state actually changes.
				bool deadOrAlive = scanner.nextString().Equals("1");
				if (deadOrAlive && !p.player.Dead)//dead
				{
					p.player.Die();
				}
				else if(!deadOrAlive && p.player.Dead)
				{
					p.player.Alive();
				}
				int weaponID = scanner.nextInt();
				// The weapon is dropped when its ID has changed or when the packet says the player
				// has none. The check below rebuilds it when Weapon is null.
				if ((p.player.WeaponID != weaponID && p.player.Weapon != null) || (p.player.Weapon != null && !p.player.hasWeapon))
				{//Get rid of old weapon
					p.player.RemoveWeapon();
				}
				p.player.WeaponID = weaponID;
				if (scanner.nextString().Equals("1"))
				{
					p.player.FiringAuto = true;
				}
				else
				{
					p.player.FiringAuto = false;
				}
				p.player.lastSniperBullet = scanner.nextInt();
		
				// A new weapon is built only when the packet says the player has one, none is
				// held, and the ID indexes mMain.Weapons.
				if (p.player.hasWeapon && p.player.Weapon == null && IsIndexIn(mMain.Weapons, p.player.WeaponID))
				{
					p.player.SetWeapon(Instantiate(mMain.Weapons[p.player.WeaponID]), p.player.WeaponID);
				}

				p.player.transform.position = scanner.nextVector3();
				if (Vector3.Distance(transform.position,p.player.transform.position) > Main.vis)
				{
					p.player.gameObject.SetActive(false);
				}
				else
				{
					p.player.gameObject.SetActive(true);
				}
				p.player.transform.forward = scanner.nextVector3();
				p.player.mRigidbody.velocity = scanner.nextVector3();
				p.player.Dir = scanner.nextVector3();
				p.player.SniperDirection = scanner.nextVector3();

				//Is he in a vehicle at the moment or is he just riding?
				int VehicleID2 = scanner.nextInt();
				// The second vehicle ID describes a vehicle the on-foot player still owns, with
				// the same state fields as a driven vehicle.
				if (VehicleID2 != -1 && !IsIndexIn(mMain.Vehicles, VehicleID2))
				{
					continue;
				}
				if (VehicleID2 != -1)
				{
					if (p.vehicle == null || p.VehicleID != VehicleID2)
					{
						if (p.VehicleID != VehicleID && p.vehicle !=null)
						{//Player is in the wrong vehicle. Destroy vehicle
							//Player is in wrong vehicle destroy and create a new one
							p.player.transform.parent = null;
							GameObject.Destroy(p.vehicle.gameObject);
						}
						p.VehicleID = VehicleID2;
						Transform newCar = Instantiate(mMain.Vehicles[VehicleID2]);
						p.vehicle = newCar.gameObject.GetComponent<Vehicle>();
						p.vehicle.mRigidbody.interpolation = RigidbodyInterpolation.None;
						p.vehicle.mRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
						p.vname = newCar.gameObject.AddComponent<Name>();
						if (p.vname.mMesh != null){
							p.vname.mMesh.text = p.Name + "'s Vehicle";
						}
						else{
							p.vname.mName = p.Name + "'s Vehicle";
						}
						p.vname.Offset = 0.6f;
						if (p.pname.mMesh != null){
							p.pname.mMesh.text = p.Name;
						}
						else{
							p.pname.mName = p.Name;
						}
						p.vname.enabled = true;
						if (p.vehicle.mCar != null)
						{
							if (color1 != -1 && color1 != p.Color1)
							{
								p.Color1 = color1;
								if (p.vehicle.mCar.Colors > 0)
								{
									p.vehicle.mCar.mRenderer.material.color = mMain.mColors[color1];
								}
							}
							if (color2 != -1 && color2 != p.Color2)
							{
								p.Color2 = color2;
								if (p.vehicle.mCar.Colors > 1)
								{
									p.vehicle.mCar.mRenderer.material.SetColor("_sColor", mMain.mColors[color2]);
								}
							}
						}
					}
					p.vehicle.transform.position = scanner.nextVector3();
					if (Vector3.Distance(transform.position,p.vehicle.transform.position) > Main.vis)
					{
						p.vehicle.gameObject.SetActive(false);
					}
					else
					{
						p.vehicle.gameObject.SetActive(true);
					}
					p.vehicle.transform.eulerAngles = scanner.nextVector3();
					p.vehicle.mRigidbody.velocity = scanner.nextVector3();
					p.vehicle.mRigidbody.angularVelocity = scanner.nextVector3();
					p.vehicle.SetInputAxis(scanner.nextVector2());
					p.vehicle.SetTorqueAxis(scanner.nextVector2());
				}
				else
				{
					// An ID of -1 means the player no longer owns a vehicle, so the local copy is
					// destroyed.
					if (p.vehicle != null)
					{
						GameObject.Destroy(p.vehicle.gameObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The check returns false for a null collection and for any index outside 0 to Count - 1.
	/// </summary>
	private static bool IsIndexIn(System.Collections.ICollection items, int index)
	{
		return items != null && index >= 0 && index < items.Count;
	}

	/// <summary>
	/// MessageNumber is incremented before each send and becomes the counter that receivers compare
	/// against oldMessageID.
	/// </summary>
	int MessageNumber;
	int byteslen;
	int lastTimea;
	public void postUpdate()
	{
		// Numbers are written in the invariant culture, in which every player reads them, whatever
		// the device's language.
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		MessageNumber ++;
		StringBuilder sb = new StringBuilder();
		// The layout is: the type, PlayerID, MessageNumber, the x, y and z of the position, the
		// view range squared, the player packet, and Main.derpynation, each on its own line.
		sb.Append ("Update\n");
		sb.Append (PlayerID);
		sb.Append ('\n');
		sb.Append (MessageNumber);
		sb.Append ('\n');
		if (mMain.inCar && mMain.mCar != null)
		{
			sb.Append (mMain.mCar.transform.position.x + "\n" + mMain.mCar.transform.position.y + "\n" + mMain.mCar.transform.position.z);
			sb.Append ('\n');
		}
		else
		{
			sb.Append (Main.mPlayer.transform.position.x + "\n" + Main.mPlayer.transform.position.y + "\n" + Main.mPlayer.transform.position.z);
			sb.Append ('\n');
		}
		// With Main.vis = 300 this sends 90000.
		sb.Append (Main.vis * Main.vis + "\n");

		//Name
		sb.Append (Main.PlayerName);
		// The packet begins with the name, because the ID is already sent on its own line.
		sb.Append(ender);

		//Chat Message
		sb.Append(Main.ChatText);
		sb.Append(ender);

		//Character
		sb.Append(Main.CharacterID);
		sb.Append(ender);

		//Chat
		sb.Append(Main.ChatInt);
		sb.Append(ender);

		//Color1
		sb.Append(Main.PermaColor1);
		sb.Append(ender);

		//Color2
		sb.Append(Main.PermaColor2);
		sb.Append(ender);

		if (mMain.inCar)
		{
			sb.Append(mMain.VehicleID);
			sb.Append(ender);
			// The driver field is '2' for a bike, '1' for a car and '3' for a tank.
			if (mMain.mCar.vehicle == Vehicle.VehicleType.Bike)
				sb.Append('2');
			else if (mMain.mCar.vehicle == Vehicle.VehicleType.Car)
				sb.Append('1');
			else if (mMain.mCar.vehicle == Vehicle.VehicleType.Tank)
				sb.Append('3');
			sb.Append(ender);
			Vector3 pos = mMain.mCar.transform.position;
			Vector3 rot = mMain.mCar.transform.eulerAngles;
			Vector3 vel = mMain.mCar.mRigidbody.velocity;
			Vector3 avel = mMain.mCar.mRigidbody.angularVelocity;
			Vector2 dir = mMain.mCar.GetInputAxis();
			Vector2 tor = mMain.mCar.GetTorqueAxis();

			sb.Append (pos.x);
			sb.Append(ender);
			sb.Append (pos.y);
			sb.Append(ender);
			sb.Append (pos.z);
			sb.Append(ender);
			
			sb.Append (rot.x);
			sb.Append(ender);
			sb.Append (rot.y);
			sb.Append(ender);
			sb.Append (rot.z);
			sb.Append(ender);

			sb.Append (vel.x);
			sb.Append(ender);
			sb.Append (vel.y);
			sb.Append(ender);
			sb.Append (vel.z);
			sb.Append(ender);

			
			sb.Append (avel.x);
			sb.Append(ender);
			sb.Append (avel.y);
			sb.Append(ender);
			sb.Append (avel.z);
			sb.Append(ender);

			sb.Append (dir.x);
			sb.Append(ender);
			sb.Append (dir.y);
			sb.Append(ender);

			sb.Append (tor.x);
			sb.Append(ender);
			sb.Append (tor.y);
		}
		else
		{
			// -1 in the vehicle field tells ProcessMessage to read the on-foot layout.
			sb.Append ("-1");
			sb.Append(ender);

			sb.Append (Main.mPlayer.hasWeapon ? '1' : '0');
			sb.Append(ender);

			sb.Append (Main.mPlayer.Dead ? '1' : '0');
			sb.Append(ender);

			sb.Append (Main.mPlayer.WeaponID);
			sb.Append(ender);

			sb.Append (Main.mPlayer.FiringAuto ? '1':'0');
			sb.Append(ender);

			sb.Append (Main.mPlayer.lastSniperBullet);
			sb.Append(ender);

			Vector3 pos = Main.mPlayer.transform.position;
			Vector3 rot = Main.mPlayer.transform.forward;
			Vector3 vel = Main.mPlayer.mRigidbody.velocity;
			Vector3 dir = Main.mPlayer.Dir;
			Vector3 sdir = Main.mPlayer.SniperDirection;

			sb.Append (pos.x);
			sb.Append(ender);
			sb.Append (pos.y);
			sb.Append(ender);
			sb.Append (pos.z);
			sb.Append(ender);

			sb.Append (rot.x);
			sb.Append(ender);
			sb.Append (rot.y);
			sb.Append(ender);
			sb.Append (rot.z);
			sb.Append(ender);
			
			sb.Append (vel.x);
			sb.Append(ender);
			sb.Append (vel.y);
			sb.Append(ender);
			sb.Append (vel.z);
			sb.Append(ender);
			
			sb.Append (dir.x);
			sb.Append(ender);
			sb.Append (dir.y);
			sb.Append(ender);
			sb.Append (dir.z);
			sb.Append(ender);
			sb.Append (sdir.x);
			sb.Append(ender);
			sb.Append (sdir.y);
			sb.Append(ender);
			sb.Append (sdir.z);
			sb.Append(ender);


			// Here the player is out of the car but mCar is still set, so its state follows as the
			// second vehicle block.
			if (mMain.mCar != null)
			{//In a car
				sb.Append (mMain.VehicleID);
				sb.Append(ender);

				Vector3 pos2 = mMain.mCar.transform.position;
				Vector3 rot2 = mMain.mCar.transform.eulerAngles;
				Vector3 vel2 = mMain.mCar.mRigidbody.velocity;
				Vector3 avel2 = mMain.mCar.mRigidbody.angularVelocity;
				Vector2 dir2 = mMain.mCar.GetInputAxis();
				Vector2 tor2 = mMain.mCar.GetTorqueAxis();
				
				sb.Append (pos2.x);
				sb.Append(ender);
				sb.Append (pos2.y);
				sb.Append(ender);
				sb.Append (pos2.z);
				sb.Append(ender);
				
				sb.Append (rot2.x);
				sb.Append(ender);
				sb.Append (rot2.y);
				sb.Append(ender);
				sb.Append (rot2.z);
				sb.Append(ender);
				
				sb.Append (vel2.x);
				sb.Append(ender);
				sb.Append (vel2.y);
				sb.Append(ender);
				sb.Append (vel2.z);
				sb.Append(ender);
				
				sb.Append (avel2.x);
				sb.Append(ender);
				sb.Append (avel2.y);
				sb.Append(ender);
				sb.Append (avel2.z);
				sb.Append(ender);
				
				sb.Append (dir2.x);
				sb.Append(ender);
				sb.Append (dir2.y);
				sb.Append(ender);
				
				sb.Append (tor2.x);
				sb.Append(ender);
				sb.Append (tor2.y);
				//Passeneger is set server sided
			}
			else
			{
				sb.Append ("-1");
			}
		}
		sb.Append('\n');
		sb.Append(Main.derpynation);

		string message = sb.ToString();
		// The culture is restored once the message is built, so the rest of the game keeps the
		// device's formatting.
		Thread.CurrentThread.CurrentCulture = culture;
		byte[] sendBytes = Encoding.UTF8.GetBytes(message);
		// The UdpClient was created with a host and port, so Send goes to that server without
		// naming an endpoint.
		client.Send(sendBytes, sendBytes.Length);
	}

	/// <summary>
	/// This needs mServers from a PlayerCount reply. Main.ServerNumber 0 picks BestServer, and any
	/// other number n picks mServers[n-1], so 3 connects to mServers[2].
	/// </summary>
	public void ConnectToServer()
	{
		//should never happen but in case it does destroy the old client and create a new one
		byte[] sendBytes = Encoding.UTF8.GetBytes("Connect\nNone");
		// The old thread and socket are closed first, so only one receiver reads the lastMessages
		// queue.
		if (client != null)
		{
			try
			{
				receiveThread.Abort();
				client.Close();
			}
			catch
			{
				client = null;
			}
		}
		if (Main.ServerNumber == 0)
		{
			//sets this as the best
			client = new UdpClient(mServers[BestServer].IP, mServers[BestServer].Port);
			client.Send(sendBytes, sendBytes.Length);

			// Connected is set right away, before the server's "Connected" reply delivers
			// PlayerID, so sending starts on the next throttle tick.
			Connected = true;
			receiveThread = new Thread(new ThreadStart(ReceiveData));
			receiveThread.IsBackground = true;
			receiveThread.Start();
		}
		else
		{
			client = new UdpClient(mServers[Main.ServerNumber-1].IP, mServers[Main.ServerNumber-1].Port);
			client.Send(sendBytes, sendBytes.Length);

			Connected = true;
			receiveThread = new Thread(new ThreadStart(ReceiveData));
			receiveThread.IsBackground = true;
			receiveThread.Start();
		}
	}
	/// <summary>
	/// After closing the game socket, this returns to the lobby and queries the server list again.
	/// </summary>
	public void DisconnectFromGame()
	{
		if (client != null)
		{
			try
			{
				receiveThread.Abort();
				client.Close();
			}
			catch
			{

			}
		}
		client = null;
		ReceiveUDP();//reconnect for getting info again
	}
	
	/// <summary>
	/// This reuses an existing client, or opens one to the lobby. It starts the receiver and sends
	/// "Query", whose PlayerCount reply Update handles.
	/// </summary>
	public void ReceiveUDP()
	{
		try
		{
			if (client == null)
			{
				client = new UdpClient(LobbyAddress, LobbyPort);
			}
			// This is the socket's receive buffer in bytes, which holds datagrams waiting between
			// reads.
			client.Client.ReceiveBufferSize = 20000;
			 receiveThread = new Thread(new ThreadStart(ReceiveData));
			 receiveThread.IsBackground = true;
			 receiveThread.Start();

			byte[] sendBytes = Encoding.UTF8.GetBytes("Query\nNone");
			client.Send(sendBytes, sendBytes.Length);
		}
		catch
		{
			// If setup fails, the socket is dropped and Disconnected is raised, and Update reports
			// it to Main.
			if (client != null)
			{
				client.Close();
				client = null;
			}
			Disconnected = true;
		}
	}
	
	/// <summary>
	/// This runs on the background thread until the socket or the thread fails. It only queues raw
	/// text; all parsing happens in Update.
	/// </summary>
	private void ReceiveData()
	{
		// Receive overwrites this endpoint with the sender's address on every datagram.
		IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
		try
		{
			 while (true)
			 {
				  byte[] data = client.Receive(ref anyIP);

				  // byteslen records the size of the latest datagram, in bytes.
				  byteslen = data.Length;
				  string text = Encoding.UTF8.GetString(data);

				  // This runs on the receive thread while Update reads and removes entries on the
				  // main thread, so both take the list's lock.
				  lock (lastMessages)
				  {
					  lastMessages.Add(text);
				  }
				  hasMessage = true;
			 }
		}
		catch (System.Exception err)
		{
			// Update logs lastMessage when a disconnect happens while connected.
			lastMessage = "" + err.GetHashCode();
			// A socket error, such as a refused or reset connection, ends the reader, so the game is
			// told it is disconnected. Closing the client or aborting the thread on purpose is not one.
			if (err is SocketException && ((SocketException)err).SocketErrorCode != SocketError.Interrupted)
			{
				Disconnected = true;
			}
		}
	}

	/// <summary>
	/// The "Derp" messages set these counters, and each join value is the baseline that the win
	/// checks compare against.
	/// </summary>
	public static int peebsinderp =0;
	public static int peebsinfallout = 0;
	public static int joinPeebsDerp = 0;
	public static int joinPeebsinfallout = 0;
	/// <summary>
	/// These start at -1, so the first set of numbers received always triggers the wiggles.
	/// </summary>
	int lastWiggle1 = -1;
	int lastWiggle2 = -1;
	int lastWiggle3 = -1;
	static Dictionary<string, int> bp;
}
