/*
 * Wraps native particle emitters and affectors in managed classes whose properties a designer
 * property grid can edit. The base classes hold a raw pointer to the native object. Each subclass
 * casts that pointer to its own native type in a private GetRealObject helper, then forwards
 * property reads and writes to the matching native getter and setter. Reads copy native vectors
 * component by component into MathEx types, while writes pass the components separately. The
 * attributes give the grid default values, descriptions, editor limits and value editors, but the
 * setters do not enforce those limits themselves.
 */
using System;
using System.ComponentModel;
using Engine.MathEx;

namespace Engine
{
	 public class NativeUtils
    {
        /// <summary>
        /// Being internal, this constructor lets only code in the same assembly create an instance.
        /// </summary>
        internal NativeUtils()
        {
        }
    }
}
namespace Engine.Renderer
{
    public partial class ParticleEmitter
    {
        /// <summary>
        /// Points at the native emitter. It must be set before any member is used, because ToString
        /// and every property dereference it with no null check.
        /// </summary>
        unsafe internal Ogre.ParticleEmitter* realObject;

        internal ParticleSystem particleSystem;

        unsafe override public string ToString()
        {
            // Builds a managed string from the native type name, so the emitter shows up by its
            // native type rather than by its managed class name.
            return new String(realObject->getTypeName());
        }

        unsafe public bool IsAlwaysEmitted()
        {
            // Returns false only when Duration is a nonzero range and RepeatDelay is the zero
            // range. For example, Duration (0,0) gives true, Duration (1,2) with RepeatDelay (0,0)
            // gives false, and Duration (1,2) with RepeatDelay (3,4) gives true.
            return ((Duration != new MathEx.Range(0, 0)) && (RepeatDelay == new MathEx.Range(0, 0))) == false;
        }

        /// <summary>
        /// Being protected, this constructor lets only derived emitter classes create an instance.
        /// </summary>
        protected ParticleEmitter()
        {
        }
    }
    public class AreaEmitter : ParticleEmitter
    {
        /// <summary>
        /// Casts the shared pointer with no type check, so realObject must really point to a native
        /// AreaEmitter or a type derived from it.
        /// </summary>
        unsafe Ogre.AreaEmitter* GetRealObject() { return (Ogre.AreaEmitter*)realObject; }

        [DefaultValue(typeof(MathEx.Vec3), "1 1 1"), Description("The size of the area from which particles are emitted.")]
        unsafe public MathEx.Vec3 Size
        {
            // Calls getSize once per component. This property has only a getter, so the size
            // cannot be changed through it.
            get { return new MathEx.Vec3(GetRealObject()->getSize().x, GetRealObject()->getSize().y, GetRealObject()->getSize().z); }
        }
    };
    public class RingEmitter : AreaEmitter
    {
        /// <summary>
        /// This private helper belongs only to RingEmitter, so the cast here is separate from the
        /// one in AreaEmitter.
        /// </summary>
        unsafe Ogre.RingEmitter* GetRealObject() { return (Ogre.RingEmitter*)realObject; }

        /// <summary>
        /// EditorLimitsRange limits only the editor to 0 to 1, and code that assigns InnerSize
        /// directly is not clamped.
        /// </summary>
        [DefaultValue(typeof(MathEx.Vec2), ".5 .5"), EditorLimitsRange(0, 1)
        , Description("The size of the clear space inside the area from where no particles are emitted."),
        Editor(typeof(MathEx.Vec2ValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public MathEx.Vec2 InnerSize
        {
            get { return new MathEx.Vec2(GetRealObject()->getInnerSize().x, GetRealObject()->getInnerSize().y); }
            // Passes X and Y to the native setter unchanged.
            set { GetRealObject()->setInnerSize(value.X, value.Y); }
        }
    };
    public class HollowEllipsoidEmitter : EllipsoidEmitter
    {
        /// <summary>
        /// Casts realObject to the hollow ellipsoid native type, so the pointer must really refer
        /// to one.
        /// </summary>
        unsafe Ogre.HollowEllipsoidEmitter* GetRealObject() { return (Ogre.HollowEllipsoidEmitter*)realObject; }

        [DefaultValue(typeof(MathEx.Vec3), ".5 .5 .5"),
        Description("The size of the clear space inside the area from where no particles are emitted.")]
        unsafe public MathEx.Vec3 InnerSize
        {
            get { return new MathEx.Vec3(GetRealObject()->getInnerSize().x, GetRealObject()->getInnerSize().y, GetRealObject()->getInnerSize().z); }
            // Passes all three components unchanged, so values outside what the editor offers
            // still reach the native object.
            set { GetRealObject()->setInnerSize(value.X, value.Y, value.Z); }
        }
    };

    public class ParticleAffector
    {
        /// <summary>
        /// Native affector pointer shared by every affector subclass. Like the emitter pointer, it
        /// must be set before ToString or any property runs.
        /// </summary>
        unsafe internal Ogre.ParticleAffector* realObject;
        unsafe override public string ToString()
        {
            return new String(realObject->getTypeName());
        }

        internal ParticleSystem particleSystem;
        /// <summary>
        /// Always reads false and ignores writes, so it holds no state. The attributes hide it from
        /// the property grid and from code completion.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public bool _CollectionEditorBugFix { get { return false; } set { } }

        protected ParticleAffector()
        {
        }
    };
    public class LinearForceAffector : ParticleAffector
    {
        /// <summary>
        /// The explicit numbers matter because ForceApplication casts between this enum and the
        /// native enum by numeric value. Renumbering these members would swap Add and Average on
        /// the native side.
        /// </summary>
        public enum ForceApplicationType { Add = 1, Average = 0 };

        unsafe Ogre.LinearForceAffector* GetRealObject() { return (Ogre.LinearForceAffector*)realObject; }

        [DefaultValue(LinearForceAffector.ForceApplicationType.Add),
        Description("Choice of how to apply the force vector to particles.")]
        unsafe public LinearForceAffector.ForceApplicationType ForceApplication
        {
            // Maps the native value to this enum by number only, so a native value other than 0 or
            // 1 would produce an unnamed enum value.
            get { return (LinearForceAffector.ForceApplicationType)GetRealObject()->getForceApplication(); }
            set { GetRealObject()->setForceApplication((Ogre.LinearForceAffector.ForceApplication)value); }
        }
    }
    public class ColourFaderAffector : ParticleAffector
    {
        unsafe Ogre.ColourFaderAffector* GetRealObject() { return (Ogre.ColourFaderAffector*)realObject; }

        [DefaultValue(typeof(MathEx.Vec4), "0 0 0 0"), Description("The color adjustment to be made per second to particles.")]
        unsafe public MathEx.Vec4 Adjust
        {
            // The getter builds the vector from the native x, y, z and w, one native call per
            // component.
            get { return new MathEx.Vec4(GetRealObject()->getAdjust().x, GetRealObject()->getAdjust().y, GetRealObject()->getAdjust().z, GetRealObject()->getAdjust().w); }
            // Reads components by index 0 to 3, so the Vec4 indexer must follow the same x, y, z,
            // w order for a set followed by a get to return the same vector.
            set { GetRealObject()->setAdjust(value[0], value[1], value[2], value[3]); }
        }
    };			//Affector for fading colours
    public class ColourFaderAffector2 : ParticleAffector
    {
        /// <summary>
        /// Casts to the two-stage native fader, which keeps two separate adjustments exposed as
        /// Adjust1 and Adjust2.
        /// </summary>
        unsafe Ogre.ColourFaderAffector2* GetRealObject() { return (Ogre.ColourFaderAffector2*)realObject; }

        [DefaultValue(typeof(MathEx.Vec4), "0 0 0 0"), Description("The color adjustment to be made per second to particles.")]
        unsafe public MathEx.Vec4 Adjust1
        {
            // Reads the first-stage adjustment with four native calls, one per component.
            get { return new MathEx.Vec4(GetRealObject()->getAdjust1().x, GetRealObject()->getAdjust1().y, GetRealObject()->getAdjust1().z, GetRealObject()->getAdjust1().w); }
            set { GetRealObject()->setAdjust1(value[0], value[1], value[2], value[3]); }
        }

        [DefaultValue(typeof(MathEx.Vec4), "0 0 0 0"), Description("The color adjustment to be made per second to particles.")]
        unsafe public MathEx.Vec4 Adjust2
        {
            // Reads the second-stage adjustment in the same way, and is independent of Adjust1.
            get { return new MathEx.Vec4(GetRealObject()->getAdjust2().x, GetRealObject()->getAdjust2().y, GetRealObject()->getAdjust2().z, GetRealObject()->getAdjust2().w); }
            set { GetRealObject()->setAdjust2(value[0], value[1], value[2], value[3]); }
        }
    };	//Affector for fading colours in 2 stages
    public class ColourInterpolatorAffector : ParticleAffector
    {
        /// <summary>
        /// The six ItemNTime properties below each bind one fixed native time slot from 0 to 5.
        /// Only the times are exposed here, not the colours.
        /// </summary>
        unsafe Ogre.ColourInterpolatorAffector* GetRealObject() { return (Ogre.ColourInterpolatorAffector*)realObject; }

        [DefaultValue(1.0f), EditorLimitsRange(0.0f, 1.0f),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Item0Time
        {
            // Slot 0 of the native time array.
            get { return GetRealObject()->getTimeAdjust(0); }
            set { GetRealObject()->setTimeAdjust(0, value); }
        }
        [DefaultValue(1.0f), EditorLimitsRange(0.0f, 1.0f),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Item1Time
        {
            get { return GetRealObject()->getTimeAdjust(1); }
            set { GetRealObject()->setTimeAdjust(1, value); }
        }
        [DefaultValue(1.0f), EditorLimitsRange(0.0f, 1.0f),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Item2Time
        {
            get { return GetRealObject()->getTimeAdjust(2); }
            set { GetRealObject()->setTimeAdjust(2, value); }
        }
        [DefaultValue(1.0f), EditorLimitsRange(0.0f, 1.0f),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Item3Time
        {
            get { return GetRealObject()->getTimeAdjust(3); }
            set { GetRealObject()->setTimeAdjust(3, value); }
        }
        [DefaultValue(1.0f), EditorLimitsRange(0.0f, 1.0f),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Item4Time
        {
            get { return GetRealObject()->getTimeAdjust(4); }
            set { GetRealObject()->setTimeAdjust(4, value); }
        }
        [DefaultValue(1.0f), EditorLimitsRange(0.0f, 1.0f),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Item5Time
        {
            get { return GetRealObject()->getTimeAdjust(5); }
            // Slot 5 is the last index that any property here uses.
            set { GetRealObject()->setTimeAdjust(5, value); }
        }
    }; //Affector for interpolating a particle between as many as 6 colours
    public class ScaleAffector : ParticleAffector
    {
        unsafe Ogre.ScaleAffector* GetRealObject() { return (Ogre.ScaleAffector*)realObject; }

        [DefaultValue(0.0f), EditorLimitsRange(0, 10), Description("The scale adjustment to be made per second to particles."),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Adjust
        {
            // Forwards the per-second scale adjustment unchanged.
            get { return GetRealObject()->getAdjust(); }
            set { GetRealObject()->setAdjust(value); }
        }
    };						//Affector for scaling 
    public class RotationAffector : ParticleAffector
    {
        unsafe Ogre.RotationAffector* GetRealObject() { return (Ogre.RotationAffector*)realObject; }

        [DefaultValue(typeof(MathEx.Range), "0 0"), EditorLimitsRange(-1000, 1000)
        , Description("The rotation speed of particles to be emitted."),
        Editor(typeof(MathEx.RangeValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public MathEx.Range RotationSpeed
        {
            // Converts each native range end through Radian's implicit conversion. This property
            // has no setter, so the rotation speed can only be read here.
            get { return new MathEx.Range(Ogre.Radian.op_implicit(GetRealObject()->getRotationSpeedRangeStart()), Ogre.Radian.op_implicit(GetRealObject()->getRotationSpeedRangeEnd())); }
        }

        [DefaultValue(typeof(MathEx.Range), "0 0"), EditorLimitsRange(-1000, 1000)
        , Description("The rotation angle of particles to be emitted."),
        Editor(typeof(MathEx.RangeValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public MathEx.Range Rotation
        {
            // Reads the start and end of the rotation angle range in the same way, and is likewise
            // read-only.
            get { return new MathEx.Range(Ogre.Radian.op_implicit(GetRealObject()->getRotationRangeStart()), Ogre.Radian.op_implicit(GetRealObject()->getRotationRangeEnd())); }
        }
    }
    public class DirectionRandomiserAffector : ParticleAffector
    {
        unsafe Ogre.DirectionRandomiserAffector* GetRealObject() { return (Ogre.DirectionRandomiserAffector*)realObject; }

        [DefaultValue(1.0f), EditorLimitsRange(.1f, 10), Description("The randomness to apply to the particles in a system."),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Randomness { get { return GetRealObject()->getRandomness(); } set { GetRealObject()->setRandomness(value); } }

        [DefaultValue(1.0f), EditorLimitsRange(.1f, 10), Description("The scope (percentage of particles which are randomised)."),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Scope { get { return GetRealObject()->getScope(); } set { GetRealObject()->setScope(value); } }

        [DefaultValue(false), Description("Flag which detemines whether particle speed is changed.")]
        unsafe public bool KeepVelocity { get { return GetRealObject()->getKeepVelocity(); } set { GetRealObject()->setKeepVelocity(value); } }
    }
    public class DeflectorPlaneAffector : ParticleAffector
    {
        unsafe Ogre.DeflectorPlaneAffector* GetRealObject() { return (Ogre.DeflectorPlaneAffector*)realObject; }

        [DefaultValue(1.0f), EditorLimitsRange(.1f, 5), Description("The bounce value of the deflection."),
        Editor(typeof(MathEx.SingleValueEditor), typeof(System.Drawing.Design.UITypeEditor))]
        unsafe public float Bounce { get { return GetRealObject()->getBounce(); } set { GetRealObject()->setBounce(value); } }
    }
}
