/*
 * Draws the level's entities through this renderer's own 320x180 camera. It sorts each active,
 * visible, non-HUD entity into a numbered layer and draws only those whose layer equals
 * TimeController.instance.renderLayer. Render opens a sprite batch with the camera matrix, reads
 * the entity list by reflection, filters and draws, then closes the batch. The constructor sets
 * the static instance that Begin reads, so a renderer must exist before Begin or Render is called.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.Entities;
using VivHelper.Entities;

namespace Celeste.Mod.Pelrelio;

public class TimeGameplayRenderer : Renderer {
    public Camera Camera;

    public TimeGameplayRenderer() {
        instance = this;
        Camera = new Camera(320, 180);
    }

    public static void Begin() {
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointWrap,
            DepthStencilState.None, RasterizerState.CullNone, null,
            instance.Camera.Matrix);
    }

    public override void Render(Scene scene) {
        Begin();
        // Lobby rooms, matched case-insensitively by name prefix, get an empty pass; End still
        // runs so the batch opened by Begin is closed.
        if (scene == null || scene.Entities == null || (scene as Level).Session.LevelData.Name.StartsWith("lobby", StringComparison.InvariantCultureIgnoreCase)) {
            End();
            return;
        }
        // Reads EntityList's private list through getEntities, visiting entities in the list's
        // stored order.
        List<Entity> entities = (List<Entity>)getEntities.GetValue(scene.Entities);
        CustomRenderExcept(entities, (int)Tags.HUD | (int)TagsExt.SubHUD, TimeController.instance.renderLayer);
        // Debug outlines are drawn only when opened by RenderDebug or the console, and only in the
        // layer-3 pass.
        if ((RenderDebug || Engine.Commands.Open) && TimeController.instance.renderLayer == 3) {
            scene.Entities.DebugRender(Camera);
        }
        End();

    }

    private void CustomRenderExcept(List<Entity> entities, int excludeTags, int targetLayer) {
        foreach (Entity e in entities) {
            // HUD and SubHUD entities are skipped in every layer.
            if (e.Active && e.Visible && !e.TagCheck(excludeTags)) {
                if (renderLayer(e) == targetLayer) {
                    e.Render();
                }
            }
        }
    }

    /// <summary>
    /// Returns the layer an entity belongs to; anything not matched falls through to 0. For a
    /// Player with greyscaleLevel 5 and timeStep1 0 the first test gives 10. With greyscaleLevel
    /// 20, timeModified false and timeStep1 0, the first two tests fail and the third gives 3.
    /// </summary>
    private int renderLayer(Entity entity) {
        if (entity is TimeKevin || entity is TimeSwapBlock || entity is TimeRotateSpinner
            || entity is TrackSpinner || entity is TimeMoveBlock || entity is TimeZipMover
            || entity is TimeFallingBlock || entity is TimeMoveBlock || entity is TimeMovingPlatform
            || entity is Water || entity is WaterFall || entity is CustomBirdTutorial
            || entity is Spring || entity is Stopwatch || entity is RectangleGlow || entity is PlatformGlow
            || entity is SpinnerGlow || entity is ColoredAbsorbOrb || entity is StopBurst || entity is Strawberry
            || entity is Refill)
            return 2;
        else if (entity is BackgroundTiles || entity is ParticleSystem)
            return 0;
        else if (entity is Decal) {
            Decal decal = (Decal)entity;
            // Solid and foreground decals follow the solids rule: 2 at greyscale 0, otherwise 3;
            // every other decal is 0.
            if (decal.Name.StartsWith("decals/SJ2021/pelrelio/solids/") || decal.Name.StartsWith("decals/SJ2021/pelrelio/fg/")) {
                if (TimeController.instance.greyscaleLevel == 0)
                    return 2;
                else
                    return 3;
            }
            return 0;
        }
        else if (entity is TrailManager.Snapshot) {
            if (((TrailManager.Snapshot)entity).UseRawDeltaTime)
                return 2;
            else
                return 0;
        }
        else if (entity is Player) {
            if (TimeController.instance.greyscaleLevel != 20 && TimePlayerSettings.instance.timeStep1 == 0.0f)
                return 10;
            else if (TimeController.instance.greyscaleLevel == 0)
                return 2;
            else if ((TimeController.instance.timeModified ? TimePlayerSettings.instance.timeStep2 : TimePlayerSettings.instance.timeStep1) == 0.0f)
                return 3;
            else
                return 2;
        }
        else if (entity is Solid || entity is FakeWall) {
            if (TimeController.instance.greyscaleLevel == 0)
                return 2;
            else
                return 3;
        } else if (entity is WaterFloatingObject) {
            // Floating objects with depth above -9999 stay in layer 0 whatever the greyscale
            // level.
            if (entity.Depth > -9999) {
                return 0;
            } else if (TimeController.instance.greyscaleLevel == 0){
                return 2;
            }
            else {
                return 3;
            }
        } else if (entity is CustomSpinner) {
            return 0;
        } else if (entity is CrystalStaticSpinner) {
            return 0;
        }
        else
            return 0;
    }

    public static void End() {
        Draw.SpriteBatch.End();
    }

    /// <summary>
    /// GetField returns null if EntityList has no such field, and Render's GetValue call would then
    /// throw.
    /// </summary>
    private static readonly FieldInfo getEntities = typeof(EntityList).GetField("entities", BindingFlags.NonPublic | BindingFlags.Instance);

    private static TimeGameplayRenderer instance;

    public static bool RenderDebug = false;
}
