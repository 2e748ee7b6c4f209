using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class Scratch
{
	ITestOutputHelper o; public Scratch(ITestOutputHelper o){this.o=o;}
	[Fact] public void Dbg ()
	{
		GameFixture.EnterZone();
		UIPanel p = Object.FindObjectsOfType<UIRoot>()[0].GetComponentsInChildren<UIPanel>(true).First(x => x.name == "Map Window");
		UIWindow.Show(p);
		GameFixture.RunUntil(() => false, 2f);
		UIGameMap map = p.GetComponentInChildren<UIGameMap>();
		o.WriteLine("map " + map + " en " + (map!=null && map.enabled) + " ls " + UILoadingScreen.isVisible + " terr " + ZoneCreator.terrain + " units " + GameUnit.list.size + " active " + p.gameObject.activeInHierarchy + " icons " + map.GetComponentsInChildren<UIGameMapIcon>(true).Length + " kids " + map.transform.childCount);
		for (int i = 0; i < GameUnit.list.size; ++i) { var u = GameUnit.list[i]; o.WriteLine(u.name + " " + u.isVisibleOnTheMap + " " + u.position + " " + u.isActive); }
		o.WriteLine("cam " + map.mapRenderer.transform.position + " " + map.mapRenderer.orthographicSize);
	}
}
