// Stand-in for Unity's Post Processing Stack (UnityEngine.Rendering.PostProcessing): a volume whose
// profile holds effect settings that can be looked up and switched off. Nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public class BoolParameter { public bool value = true; }

    public class PostProcessEffectSettings
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter();
    }

    public class Bloom : PostProcessEffectSettings { }
    public class AmbientOcclusion : PostProcessEffectSettings { }

    public class PostProcessProfile
    {
        readonly List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings, new()
        {
            T effect = new T();
            settings.Add(effect);
            return effect;
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
    }

    public class PostProcessVolume : Behaviour
    {
        public PostProcessProfile profile = new PostProcessProfile();
    }
}
