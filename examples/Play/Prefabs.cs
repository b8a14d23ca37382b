// The prefabs an area scene references: the car, the gold truck, the lap reward text and the experience particles.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    public sealed partial class Scenes
    {
        /// <summary>
        /// A car: sprite child first (it is the car's first SpriteRenderer), gift wrapping off, trail, particles,
        /// the animations the scripts restart by id, and a collider on the car layer.
        /// </summary>
        private static GameObject MakeCarPrefab(GameObject _lapReward, GameObject _expParticles)
        {
            // The car is assembled on its root: layer, Car script, a 0.6 by 0.5 box collider, then
            // one DOTweenAnimation per id in the list, all five on the root itself and told apart
            // only by their id.
            GameObject root = new GameObject("Car");
            Engine.MakePrefab(root);
            root.layer = Placeholders.CarLayer;
            Car car = root.AddComponent<Car>();
            Collider(root, 0.6f, 0.5f);
            foreach (string id in new[] { "Merge", "SwitchSpot", "Highlight", "HighlightAfterFreeCarAd", "HighlightAfterUpgradeAd" })
            {
                Anim(root, id);
            }

            // Sprite has to be made before GiftWrapping, which also holds a SpriteRenderer;
            // swapping the two lines would make the gift renderer the first one among the
            // children.
            car.SR = Obj("Sprite", root.transform).AddComponent<SpriteRenderer>();
            GameObject gift = Obj("GiftWrapping", root.transform);
            car.giftWrapping = gift.AddComponent<SpriteRenderer>();
            car.giftWrapping.sprite = Placeholders.Sprite("GiftBox");
            // The gift sprite is assigned but hidden, so a freshly made car shows no wrapping
            // until some other code enables the renderer.
            car.giftWrapping.enabled = false;
            // Set looks fields up by their exact name through reflection and throws
            // MissingFieldException when the chain of types has none, so each string here must
            // match the field as spelled.
            Set(car, "giftAnim", Anim(gift, "GiftAnimation"));
            car.giftWrappingShadow = Placeholders.Sprite("CrateShadow");
            Set(car, "TR", Obj("Trail", root.transform).AddComponent<TrailRenderer>());
            Set(car, "highlightSprite", Obj("HighlightSprite", root.transform));
            Set(car, "mergeParticles", Particles("MergeParticles", root.transform));
            Set(car, "speedParticles", Particles("SpeedParticles", root.transform));
            Set(car, "spriteChangeParticles", Particles("SpriteChangeParticles", root.transform));
            // SmokeTrailInner is nested under the smoke system rather than under the root, and
            // only the outer system goes into the field.
            ParticleSystem smoke = Particles("SmokeTrail", root.transform);
            Particles("SmokeTrailInner", smoke.transform);
            Set(car, "smokeTrailParticles", smoke);
            Set(car, "speedUpStars", Particles("SpeedUpStars", root.transform));
            Set(car, "confettiParticles", Particles("Confetti", root.transform));
            Set(car, "boxParticles", Particles("BoxParticles", root.transform));
            // Both arguments arrive as already built objects, so their builders have to run before
            // this one.
            Set(car, "rewardText", _lapReward);
            Set(car, "expParticlesPrefab", _expParticles);
            return root;
        }

        /// <summary>The gold truck: collider, sprite child, coin dust and the other particles.</summary>
        private static GameObject MakeGoldTruckPrefab(GameObject _rewardText)
        {
            // Built like the car but left on the default layer, with a larger 0.8 by 0.6 collider
            // and a sprite child whose image is set here.
            GameObject root = new GameObject("GoldTruck");
            Engine.MakePrefab(root);
            GoldTruck truck = root.AddComponent<GoldTruck>();
            Collider(root, 0.8f, 0.6f);
            Obj("Sprite", root.transform).AddComponent<SpriteRenderer>().sprite = Placeholders.Sprite("GoldTruck");
            // The two coin dust systems are kept in locals because they go into their own fields
            // and into gameobjectsToDisable below.
            ParticleSystem left = Particles("LeftCoinDust", root.transform);
            ParticleSystem right = Particles("RightCoinDust", root.transform);
            Set(truck, "leftCoinDust", left);
            Set(truck, "rightCoinDust", right);
            Set(truck, "spawnParticles", Particles("SpawnParticles", root.transform));
            Set(truck, "hitParticles", Particles("HitParticles", root.transform));
            Set(truck, "dissapearParticles", Particles("DissapearParticles", root.transform));
            Set(truck, "deathParticles", Particles("DeathParticles", root.transform));
            Set(truck, "rewardTextObject", _rewardText);
            // The array holds their GameObjects, not the ParticleSystem components.
            Set(truck, "gameobjectsToDisable", new GameObject[] { left.gameObject, right.gameObject });
            return root;
        }

        /// <summary>The text that rises from a car crossing the finish: its first child holds the text.</summary>
        private static GameObject MakeLapRewardPrefab()
        {
            // The root gets RewardText and the rise animation, and the text child gets the fade,
            // so the two tweens act on different transforms.
            GameObject root = new GameObject("LapReward");
            Engine.MakePrefab(root);
            root.AddComponent<RewardText>();
            Anim(root, "RewardRise");
            // Made before Coin so that it stays the first child; it sits 0.132 to the left of the
            // root.
            GameObject text = Obj("Text", root.transform, -0.132f, 0f);
            text.AddComponent<TextMeshProUGUI>();
            Anim(text, "RewardFade");
            Obj("Coin", root.transform).AddComponent<Image>().sprite = Placeholders.Sprite("Coin");
            return root;
        }

        /// <summary>
        /// The ExperienceParticles script and its ParticleSystem share one object, which has no
        /// children.
        /// </summary>
        private static GameObject MakeExpParticlesPrefab()
        {
            GameObject root = new GameObject("ExpParticles");
            Engine.MakePrefab(root);
            root.AddComponent<ExperienceParticles>();
            root.AddComponent<ParticleSystem>();
            return root;
        }
    }
}
