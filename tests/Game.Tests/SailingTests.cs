using UnityEngine;
using Xunit;

/// <summary>
/// Sailing (J12-J15): the player's ship driven by the keyboard and the mouse, TestShip's offline drive,
/// the airship's flight and the zone's edge, through the example's scenes and prefabs.
/// </summary>

public class SailingTests
{
	/// <summary>
	/// J12: W is a throttle lever, the cruising speed is limited by the wind and the stats, D steers the course,
	/// the brake stops the ship, A turns it in place; it stays on the water, the camera follows and UIPlayerSpeed shows the speed.
	/// </summary>

	[Fact]
	public void KeysSailTheShip ()
	{
		GameFixture.EnterZone();
		GameShip ship = MyPlayer.ownedShip;
		Place(ship, new Vector3(-40f, 0f, 116f), 90f);
		Vector3 start = ship.position;

		Hold(KeyCode.W, 3f);
		Assert.Equal(1f, ship.moveAxis.y);
		Assert.InRange(ship.position.x - start.x, 6f, 9f);
		Assert.Equal(0f, ship.position.y, 0.005);
		Assert.Equal(Mathf.RoundToInt(ship.currentSpeed * 10f).ToString(), GameObject.Find("Speed").GetComponent<UILabel>().text);
		Assert.True(Vector3.Distance(GameObject.Find("Follow Player Ship").transform.position, ship.position) < 0.5f, "The camera does not follow");

		// The lever stays forward: the speed settles just under the top speed that the wind allows
		Engine.RunFor(3f);
		Assert.InRange(ship.currentSpeed, 0.8f * ship.maximumEffectiveSpeed, ship.maximumEffectiveSpeed);

		// Steering turns the heading to the right, and the course follows it
		Hold(KeyCode.D, 1f);
		Assert.InRange(ship.transform.eulerAngles.y, 130f, 180f);
		Assert.True(Vector3.Angle(ship.movementVelocity, ship.flatForward) < 20f, "The ship slides sideways");

		// The brake pulls the lever back and stops the ship; steering then turns it in place
		Hold(KeyCode.Space, 2f);
		Assert.Equal(0f, ship.moveAxis.y);
		Assert.True(ship.currentSpeed < 0.1f, "The brake does not stop the ship");
		Vector3 stopped = ship.position;
		Hold(KeyCode.A, 1f);
		Assert.InRange(ship.transform.eulerAngles.y, 60f, 130f);
		Assert.True(Vector3.Distance(stopped, ship.position) < 0.5f, "Turning in place moved the ship");
	}

	/// <summary>
	/// J13: holding the mouse button on the sea drives the ship toward that point; releasing hands control back.
	/// </summary>

	[Fact]
	public void MouseSteersTowardTheSea ()
	{
		GameFixture.EnterZone();
		GameShip ship = MyPlayer.ownedShip;
		Place(ship, new Vector3(-40f, 0f, 116f), 90f);
		Engine.RunFor(3f);

		// A point ahead and to the left (north of an eastbound ship)
		Engine.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(-30f, 0f, 126f));
		Engine.SetKey(KeyCode.Mouse0, true);
		Engine.RunFor(1f);
		Assert.True(MouseControl.isActive);
		Assert.True(ship.moveAxis.y > 0.5f, "The ship does not move toward the point");
		Assert.InRange(ship.transform.eulerAngles.y, 20f, 85f);
		Engine.SetKey(KeyCode.Mouse0, false);
		Engine.Run(2);
		Assert.False(MouseControl.isActive);
	}

	/// <summary>
	/// J13, J14: offline, TestShip drives the airship from the keys, F fires its breath; Space takes off and lands,
	/// and a landing next to another ship is refused.
	/// </summary>

	[Fact]
	public void TestShipDrivesAndFliesOffline ()
	{
		GameFixture.Reset();
		GameAirShip air = Spawn("Ships/Zeppelin", Vector3.zero).GetComponent<GameAirShip>();
		air.gameObject.AddComponent<TestShip>();
		SkillFireBreath skill = air.gameObject.AddComponent<SkillFireBreath>();
		Engine.Run(2);

		Hold(KeyCode.W, 2f);
		Assert.True(air.position.z > 2f, "TestShip does not drive the ship");
		Hold(KeyCode.F, 0f);
		Assert.True(skill.breath.isActive, "F does not fire the breath");

		Hold(KeyCode.Space, 0f);
		Engine.RunFor(4f);
		Assert.True(air.isFlying);
		Assert.Equal(1f, air.hoveringHeight);
		Assert.True(air.position.y > 4f, "The airship does not rise");

		GameObject other = Spawn("Ships/Sloop", air.position + new Vector3(2f, -air.position.y, 0f));
		Hold(KeyCode.Space, 0f);
		Engine.RunFor(1f);
		Assert.True(air.isFlying, "Landing next to a ship");

		Object.Destroy(other);
		Hold(KeyCode.Space, 0f);
		Engine.RunFor(4f);
		Assert.False(air.isFlying);
		Assert.Equal(0f, air.hoveringHeight);
		Assert.True(air.position.y < 0.5f, "The airship does not land");
	}

	/// <summary>
	/// J14: the player's airship takes off with its SkillAirShip icon and hovers; over land the skill can't land it
	/// and a landing falls back to flight; over open water the skill lands it.
	/// </summary>

	[Fact]
	public void AirshipSkillFliesAndLandsOnlyOnWater ()
	{
		GameFixture.EnterZone();
		GameShip sloop = MyPlayer.ownedShip;
		GamePlayer.me.SetShip("Zeppelin");
		sloop.DestroySelf();
		Engine.Run(3);
		GameShip.Create(GamePlayer.me, new Vector3(-40f, 0f, 116f), 90f);
		Assert.True(GameFixture.RunUntil(() => MyPlayer.ownedShip is GameAirShip, 5f), "No airship");
		GameAirShip air = (GameAirShip)MyPlayer.ownedShip;
		SkillAirShip skill = air.GetComponent<SkillAirShip>();
		Assert.True(GameFixture.RunUntil(() => GameObject.Find("SkillAirShip") != null, 2f), "The skill bar shows no SkillAirShip");

		UICamera.Click(GameObject.Find("SkillAirShip"));
		Engine.RunFor(4f);
		Assert.True(air.isFlying);
		Assert.True(air.position.y > 4f, "The airship does not rise");

		Vector3 land = Vector3.zero;
		for (int i = 0; GameTools.SampleHeight(land) < 1f; ++i) land = new Vector3(i % 60 * 4f - 120f, air.position.y, i / 60 * 4f - 120f);
		Place(air, land, 90f);
		Engine.Run(2);
		Assert.False(skill.isUsable, "Landing is offered over land");
		air.isFlying = false;
		Engine.RunFor(1f);
		Assert.True(air.isFlying, "The airship landed on land");

		Place(air, new Vector3(-40f, air.position.y, 116f), 90f);
		Engine.Run(2);
		UICamera.Click(GameObject.Find("SkillAirShip"));
		Engine.RunFor(5f);
		Assert.False(air.isFlying);
		Assert.True(air.position.y < 0.5f, "The airship does not land");
	}

	/// <summary>
	/// J15: a ship sailing over the zone's edge takes its player into the neighbouring zone, arriving at the opposite edge,
	/// also after it touched an edge toward a blocked zone (or none), where it can't travel; an NPC crossing the edge sinks.
	/// </summary>

	[Fact]
	public void LeavingTheZoneTravelsToTheNeighbour ()
	{
		GameFixture.EnterZone();
		ZoneData from = GameWorld.region;
		GameShip npc = null;
		for (int i = 0; i < GameShip.list.size; ++i) if (GameShip.list[i].player == null) npc = GameShip.list[i];
		Place(npc, new Vector3(0f, 0f, 140f), 0f);
		Engine.Run(3);
		Assert.False(npc.isActive, "The NPC did not sink at the edge");

		// The first open neighbour: east, north, west, south
		int[] dx = { 1, 0, -1, 0 }, dz = { 0, 1, 0, -1 };
		int d = 0;
		ZoneData to = null;
		for (; d < 4; ++d) if ((to = GameWorld.GetZone(from.x + dx[d], from.y + dz[d])) != null && !to.isBlocked) break;
		Vector3 dir = new Vector3(dx[d], 0f, dz[d]);

		// An edge toward a blocked zone, or toward none past the world's border
		int b = 0;
		for (; b < 4; ++b) { ZoneData z = GameWorld.GetZone(from.x + dx[b], from.y + dz[b]); if (z == null || z.isBlocked) break; }
		GameShip ship = MyPlayer.ownedShip;
		Place(ship, new Vector3(dx[b], 0f, dz[b]) * 140f, 0f);
		Engine.Run(3);
		Assert.Equal(from.id, TNManager.channelID);

		Place(ship, dir * 124f, Quaternion.LookRotation(dir).eulerAngles.y);
		Engine.SetKey(KeyCode.W, true);
		bool arrived = GameFixture.RunUntil(() => TNManager.channelID == to.id && GameZone.isReady && MyPlayer.ownedShip != null && MyPlayer.ownedShip != ship, 30f);
		Engine.SetKey(KeyCode.W, false);
		Assert.True(arrived, "The ship did not travel to zone " + to.id);
		Assert.True(Vector3.Dot(MyPlayer.ownedShip.position, dir) < -100f, "The ship did not arrive at the opposite edge");
	}

	/// <summary>
	/// Hold the key for the given seconds (one frame at 0), then release it, as the example's "key" line does.
	/// </summary>

	static void Hold (KeyCode key, float seconds)
	{
		Engine.SetKey(key, true);
		if (seconds > 0f) Engine.RunFor(seconds);
		else Engine.Step();
		Engine.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>
	/// Put the ship at rest at the position, facing the angle.
	/// </summary>

	static void Place (GameShip ship, Vector3 pos, float angle)
	{
		Rigidbody rb = ship.GetComponent<Rigidbody>();
		rb.position = pos;
		rb.rotation = Quaternion.Euler(0f, angle, 0f);
		rb.velocity = Vector3.zero;
		rb.angularVelocity = Vector3.zero;
	}

	/// <summary>
	/// An active copy of the prefab at the position.
	/// </summary>

	static GameObject Spawn (string path, Vector3 pos)
	{
		GameObject go = (GameObject)Object.Instantiate(Resources.Load<GameObject>(path), pos, Quaternion.identity);
		go.SetActive(true);
		return go;
	}
}
