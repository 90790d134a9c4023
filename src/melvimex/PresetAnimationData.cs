/*
 * Keeps the table of built-in preset animations, where each entry pairs a localized display name,
 * a fixed code and a factory. The static constructor fills a static list with one Ken Burns entry
 * and four move entries, and All exposes that list for lookup by code. Animation calls the factory
 * on every read instead of caching its result. PresetAnimationConfiguration only carries Ken Burns
 * and movement settings as public fields.
 */
using System;
using System.Collections.Generic;

namespace melvimex
{
    public class PresetAnimationConfiguration
    {
        public float kenBurnsCenterStartX, kenBurnsCenterStartY;
        public float kenBurnsCenterEndX, kenBurnsCenterEndY;
        public float kenBurnsScaleStart;
        public float kenBurnsScaleEnd;
        public KenBurnsInterpolation kenBurnsInterpolation;
        public float moveSpeed;//移動速度
    }

    // アニメーションのプリセットデータ
    public class PresetAnimationData
    {
        readonly string name;
        readonly string char_code;
        readonly Func<IPresetAnimation> factory;

        // プリセットアニメーションだけのテーブル。
        static List<PresetAnimationData> animations = new List<PresetAnimationData>();

        // プリセットアニメーションを登録
        static PresetAnimationData()
        {
            // The order of these adds is the order All enumerates them in, and lookups return the
            // first entry whose code matches.
            animations.Add(new PresetAnimationData(MessageTable.get("textPresetAnimationKenBurns2"), "ken_burns", new KenBurnsPresetFactory().getFactory()));

            // The last two MovePresetFactory arguments carry the direction: (-1, 0) left, (1, 0)
            // right, (0, -1) top and (0, 1) bottom.
            animations.Add(new PresetAnimationData(MessageTable.get("textPresetAnimationMoveLeft"),   "move_left", (new MovePresetFactory(0,0,-1 , 0)).getFactory()));//（左に流れる）
            animations.Add(new PresetAnimationData(MessageTable.get("textPresetAnimationMoveRight"),  "move_right", (new MovePresetFactory(0, 0, 1, 0)).getFactory()));//（右に流れる）
            animations.Add(new PresetAnimationData(MessageTable.get("textPresetAnimationMoveTop"),     "move_top", (new MovePresetFactory(0, 0, 0, -1)).getFactory()));//（上に流れる）
            // The code is spelled with a capital B. Lookups compare with ==, which is
            // case-sensitive, so callers must use this exact spelling.
            animations.Add(new PresetAnimationData(MessageTable.get("textPresetAnimationMoveBottom"),  "move_Bottom", (new MovePresetFactory(0, 0, 0, 1)).getFactory()));//（下に流れる）
        }

        public PresetAnimationData(string name, string char_code, Func<IPresetAnimation> animation)
        {
            this.name = name;
            this.char_code = char_code;
            this.factory = animation;
        }

        public string Name
        {
            get { return name; }
        }

        public string CharCode
        {
            get { return char_code; }
        }

        public IPresetAnimation Animation
        {
            // A null factory yields null rather than throwing.
            get { if (factory != null) return factory(); else return null; }
        }

        public static IEnumerable<PresetAnimationData> All
        {
            // This returns the static list itself, typed only as IEnumerable.
            get { return animations; }
        }
    }
}
