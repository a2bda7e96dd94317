/*
 * Turns map data into a BurstZone that spans the room. The data constructor reads all the zone
 * settings. Added sizes the zone's hitbox to the level's width and height, adds the zone to the
 * scene and removes the controller, so only the zone stays.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace ContortHelper {
	[CustomEntity("ContortHelper/BurstZoneController")]
	public class BurstZoneController : ControllerEntity, IBurst {
		public BurstZoneController(BurstZone zone) => this.zone = zone;

		public BurstZoneController(EntityData data, Vector2 offset) : this(new BurstZone(
			offset,
			EntityDatas.Textures(data, GFX.Game, "textures", "util/displacementcircle").ToArray(), 0f, 0f,
			EntityDatas.Vector2(data, "burstDuration", 1.5f, 1.5f, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "coroutineDuration", 0, 0, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "radiusFrom", 0, 0, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "radiusTo", 50, 50, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "alpha", 1, 1, "Minimum", "Maximum"),
			EntityDatas.Easer(data, "alphaEaser", Ease.CubeInOut), EntityDatas.Easer(data, "radiusEaser", Ease.CubeInOut),
			data.Int("amountPerUpdate", 1), data.Bool("needed")
		)) {
		}

		private readonly BurstZone zone;

		public override void Added(Scene scene) {
			base.Added(scene);
			Level level = (Level) scene;
			// The sizing happens here rather than in the constructor because the level bounds are
			// only reachable once the scene is given.
			zone.Collider = new Hitbox(level.Bounds.Width, level.Bounds.Height, 0, 0);
			scene.Add(zone);
			RemoveSelf();
		}
	}
}
