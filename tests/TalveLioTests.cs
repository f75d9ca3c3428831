/*
 * Checks TalveLio helpers: the Json.NET contract resolvers, RandomArrayIndex, renderer bounds, a
 * pooled object's timer and the MathUtil angle and curve functions. Most checks need no scene; the
 * bounds and pool tests start Title first, and the pool test advances time with Player.Run.
 */
using System.Linq;
using Newtonsoft.Json;
using TalveLio;
using UnityEngine;
using Xunit;

namespace Tests {
	public class TalveLioTests {
		/// <summary>
		/// Json.NET serializes public fields. One name is Pascal case and one is underscored, so
		/// each resolver's rename shows up on one of them.
		/// </summary>
		class Person { public string FirstName = "Ann"; public string first_name_again = "Bo"; }

		[Fact]
		public void TheContractResolversRenameProperties() {
			// FirstName becomes first_name under the underscore resolver, and first_name_again
			// becomes FirstNameAgain under the Pascal one.
			string underscore = JsonConvert.SerializeObject(new Person(), new JsonSerializerSettings { ContractResolver = new UnderscoreLowerCasePropertyNameContractResolver() });
			Assert.Contains("\"first_name\":\"Ann\"", underscore);
			string pascal = JsonConvert.SerializeObject(new Person(), new JsonSerializerSettings { ContractResolver = new PascalCasePropertyNameContractResolver() });
			Assert.Contains("\"FirstNameAgain\":\"Bo\"", pascal);
		}

		[Fact]
		public void RandomArrayIndexShufflesEachPassWithoutRepeats() {
			var index = new RandomArrayIndex(3);
			// 30 draws make 10 passes of 3. Each pass is a permutation of 0, 1 and 2, and the next
			// check finds no value drawn twice in a row, even across a pass boundary.
			int[] taken = Enumerable.Range(0, 30).Select(_ => index.Advance).ToArray();
			for (int pass = 0; pass < 10; pass++)
				Assert.Equal(new[] { 0, 1, 2 }, taken.Skip(pass * 3).Take(3).OrderBy(i => i));
			for (int i = 1; i < taken.Length; i++) Assert.NotEqual(taken[i - 1], taken[i]);
		}

		[Fact]
		public void RendererBoundsWithoutSizeAreCentredOnTheObject() {
			Host.Scenes.Start("Title");
			var go = new GameObject("Sprite");
			go.transform.position = new Vector3(2f, 3f, 0f);
			// With no mesh, the bounds are centred on the object at (2, 3, 0); after a 2 × 2 quad
			// is built they are 2 × 2 × 0.
			Assert.Equal(new Vector3(2f, 3f, 0f), go.AddComponent<MeshRenderer>().GetBounds().center);
			Host.Build.Quad(go, 2f, 2f);
			Assert.Equal(new Vector3(2f, 2f, 0f), go.GetComponent<MeshRenderer>().GetBounds().size);
		}

		[Fact]
		public void APooledObjectGoesBackToItsPoolAfterItsDurationCountedFromItsLastEnable() {
			Host.Scenes.Start("Title");
			var go = new GameObject("Puff");
			go.SetActive(false);
			Host.Build.Add<SimplePooledObject>(go, p => p.GameObjectPool = new GameObjectPool());
			// Enabled at 0 and enabled again at 0.5 s. It is still active 0.9 s later (1.4 s in
			// all) and inactive 0.2 s after that, so the time is counted from the last enable and
			// lies between 0.9 and 1.1 s.
			go.SetActive(true);
			Player.Run(0.5f);
			go.SetActive(false);
			go.SetActive(true);
			Player.Run(0.9f);
			Assert.True(go.activeSelf);
			Player.Run(0.2f);
			Assert.False(go.activeSelf);
		}

		[Fact]
		public void MathUtilWrapsAnglesAndPeriods() {
			// Angles wrap into [-180, 180): 190 gives -170, 180 gives -180 and -350 gives 10.
			// WrappedPeriodic brings 2.25 to 0.25, SignedAngle counts counter-clockwise as
			// positive, and Bezier at t = 1 returns the last point.
			Assert.Equal(-170f, MathUtil.WrappedAngle(190f), 3);
			Assert.Equal(-180f, MathUtil.WrappedAngle(180f), 3);
			Assert.Equal(10f, MathUtil.WrappedAngle(-350f), 3);
			Assert.Equal(0.25f, MathUtil.WrappedPeriodic(2.25f, 1f, 0.5f), 3);
			Assert.Equal(90f, MathUtil.SignedAngle(Vector2.right, Vector2.up), 3);
			Assert.Equal(-90f, MathUtil.SignedAngle(Vector2.up, Vector2.right), 3);
			Assert.Equal(Vector2.one, MathUtil.Bezier(Vector2.zero, Vector2.up, Vector2.right, Vector2.one, 1f));
		}
	}
}
