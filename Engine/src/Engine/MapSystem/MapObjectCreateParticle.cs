namespace Engine.MapSystem
{
    using System;



    using Engine;

    using Engine.MathEx;

    using Engine.Utils;

    using Engine.EntitySystem;

    using System.ComponentModel;

    using Engine.Renderer;



    /// <summary>
	/// Defines the node of the map which create a particle.
	/// </summary> 
	public sealed class MapObjectCreateParticle : MapObjectCreateObject
	{
		string particleName = "";

		bool ownerRotation;

		/// <summary>
		/// Gets or sets the name of the particle system.
		/// </summary>
		[Description("The particle system name.")]
		[Editor(typeof(EditorParticleUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Particle")]
		public string ParticleName
		{
			get { return particleName; }
			set { particleName = value; }
		}

		/// <summary>
		/// Gets or sets a value whether indicates he will consider rotation of the parent, at calculation of the rotation.
		/// </summary> 
		[DefaultValue(false)]
		[Description("A value whether indicates he will consider rotation of the parent, at calculation of the rotation.")]
		[Category("Particle")]
		public bool OwnerRotation
		{
			get { return ownerRotation; }
			set { ownerRotation = value; }
		}

		/// <summary>
		/// Load from the text block.
		/// </summary> 
		internal override bool OnLoad(TextBlock block)
		{
			if (!base.OnLoad(block))
				return false;

			ParticleName = block.GetAttribute(global::StringDecoder.DecodeBase64("cABhAHIAdABpAGMAbABlAE4AYQBtAGUA"));
			if (block.IsAttributeExist(global::StringDecoder.DecodeBase64("bwB3AG4AZQByAFIAbwB0AGEAdABpAG8AbgA=")))
				ownerRotation = bool.Parse(block.GetAttribute(global::StringDecoder.DecodeBase64("bwB3AG4AZQByAFIAbwB0AGEAdABpAG8AbgA=")));

			return true;
		}

		/// <summary>
		/// Save to the text block.
		/// </summary> 
		internal override bool OnSave(TextBlock block)
		{
			if (ParticleName == null || ParticleName == "")
			{
				Log.Warning(global::StringDecoder.DecodeBase64("RABpAGUAIABPAGIAagBlAGMAdAAgAFAAYQByAHQAaQBjAGwAZQAgAG4AbwB0ACAAaQBuAGkAdABpAGEAbABpAHoAZQBkAC4A"));
				return false;
			}

			block.SetAttribute(global::StringDecoder.DecodeBase64("cABhAHIAdABpAGMAbABlAE4AYQBtAGUA"), ParticleName);
			if (ownerRotation)
				block.SetAttribute(global::StringDecoder.DecodeBase64("bwB3AG4AZQByAFIAbwB0AGEAdABpAG8AbgA="), ownerRotation.ToString());

			return base.OnSave(block);
		}

		/// <summary>
		/// Returns a string that represents the MapObjectCreateParticle.
		/// </summary> 
		public override string ToString()
		{
			return global::StringDecoder.DecodeBase64("") + (ParticleName != "" ? ParticleName : global::StringDecoder.DecodeBase64("KABuAG8AdAAgAGkAbgBpAHQAaQBhAGwAaQB6AGUAZAApAA=="));
		}

		internal override string TextBlockName
		{
			get { return global::StringDecoder.DecodeBase64("cABhAHIAdABpAGMAbABlAA=="); }
		}

		/// <summary>
		/// Determines whether this instance can create objects.
		/// </summary> 
		internal override bool CanCreateObjects()
		{
			if (ParticleName == null || ParticleName == "")
				return false;

			return base.CanCreateObjects();
		}

		/// <summary>
		/// Creates the object for the owner.
		/// </summary> 
		internal override object OnCreateObject(MapObject owner)
		{
			SceneNode node;

			if (!AttachToOwner)
			{
				var particle = SceneManager.Instance.CreateParticleSystem(ParticleName);
				if (particle == null)
				{
					Log.Warning(global::StringDecoder.DecodeBase64("TwBiAGoAZQBjAHQAcwAgAEMAcgBlAGEAdABpAG8AbgAgAEMAbwBsAGwAZQBjAHQAaQBvAG4AOgAgAFAAYQByAHQAaQBjAGwAZQAgAHMAeQBzAHQAZQBtACAAbABvAGEAZAAgAGYAYQBpAGwAZQBkACAAIgB7ADAAfQAiACAAKAB7ADEAfQApAA=="), ParticleName, owner.Type.Name);
					return null;
				}

				//create SceneNode
				var createdNode = new SceneNode();

				//calculate
				CalculateMatrix(owner, out var position, out var rotation, out var scale);

				//with scale.
				createdNode.Position = position;
				if (OwnerRotation)
					createdNode.Rotation = rotation;
				createdNode.Scale = scale;
				createdNode.Attach(particle);

				Map.Instance.AddTimedParticleSystem(particle, createdNode, LifeTime);

				node = createdNode;
			}
			else
			{
				if (string.IsNullOrEmpty(ParticleName))
					return null;

				var attachedParticle = new MapObjectAttachedParticle();
				attachedParticle.PositionOffset = Position;
				attachedParticle.RotationOffset = Rotation;
				attachedParticle.ScaleOffset = Scale;
				attachedParticle.RemainingTime = LifeTime;
				attachedParticle.OwnerRotation = OwnerRotation;
				attachedParticle.SetParticleSystem(ParticleName);
				owner.Attach(attachedParticle);

				node = attachedParticle.SceneNode;
			}

			return node;
		}
	}
}
