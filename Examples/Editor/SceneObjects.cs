/*
 * Feeds the gizmo's snapping from GizmoConfig, ties gizmo edits to a scene node, and provides the
 * snap page of the options dialog. EditorGizmo reads GizmoConfig each time the gizmo asks, while
 * SnapOptionsLeaf copies the switches when built and writes them back only in OnOK, so a confirmed
 * dialog changes what EditorGizmo returns next.
 */
using System.ComponentModel;
using EditorBase;
using Engine.MathEx;
using Engine.Renderer;

namespace EditorExample
{
	/// <summary>
	/// The gizmo: a snap step from GizmoConfig while that snap is switched on, else none.
	/// </summary>
	class EditorGizmo : Gizmo
	{
		protected override float OnGetSnapMove()
		{
			// A switched-off snap returns 0 but leaves snapMoveValue as it is, so switching it on
			// again gives the old step.
			return GizmoConfig.snapMove ? GizmoConfig.snapMoveValue : 0;
		}

		protected override Degree OnGetSnapRotate()
		{
			return GizmoConfig.snapRotate ? GizmoConfig.snapRotateValue : new Degree( 0 );
		}

		protected override float OnGetSnapScale()
		{
			return GizmoConfig.snapScale ? GizmoConfig.snapScaleValue : 0;
		}
	}

	/// <summary>
	/// A scene node with a mesh, moved, turned and scaled by the gizmo.
	/// </summary>
	class NodeObject : GizmoObject
	{
		public string Name;
		public readonly SceneNode Node = new SceneNode();

		public NodeObject( string name, string meshName, Vec3 position )
		{
			Name = name;
			// The mesh is created from meshName and attached here, so moving Node moves the mesh.
			Node.Attach( SceneManager.Instance.CreateMeshObject( meshName ) );
			Node.Position = position;
		}

		/// <summary>
		/// Position, Rotation and Scale read and write Node directly, so each gizmo change goes
		/// straight to the node with no copy kept here.
		/// </summary>
		public override Vec3 Position
		{
			get { return Node.Position; }
			set { Node.Position = value; }
		}

		public override Quat Rotation
		{
			get { return Node.Rotation; }
			set { Node.Rotation = value; }
		}

		public override Vec3 Scale
		{
			get { return Node.Scale; }
			set { Node.Scale = value; }
		}

		public override bool IsAllowMove()
		{
			return true;
		}

		public override bool IsAllowRotate()
		{
			return true;
		}

		public override bool IsAllowScale()
		{
			return true;
		}

		public override string ToString()
		{
			// Position and angles print with one decimal and scale with two, so a unit scale
			// prints as 1.00.
			Angles angles = Rotation.ToAngles();
			return string.Format( "{0}: position ({1:F1} {2:F1} {3:F1}), angles ({4:F1} {5:F1} {6:F1}), scale ({7:F2} {8:F2} {9:F2})",
				Name, Position.X, Position.Y, Position.Z, angles[ 0 ], angles[ 1 ], angles[ 2 ], Scale.X, Scale.Y, Scale.Z );
		}
	}

	/// <summary>
	/// The gizmo's options page with the snap switches; it refuses a negative snap step.
	/// </summary>
	class SnapOptionsLeaf : GizmoOptionsLeaf
	{
		/// <summary>
		/// These copies are taken when the page is built; grid edits change only them until OnOK.
		/// </summary>
		bool snapMove = GizmoConfig.snapMove;
		bool snapRotate = GizmoConfig.snapRotate;
		bool snapScale = GizmoConfig.snapScale;

		[Category( "Snap" )]
		[DisplayName( "Move Snap On" )]
		public bool SnapMove
		{
			get { return snapMove; }
			set { snapMove = value; }
		}

		[Category( "Snap" )]
		[DisplayName( "Rotate Snap On" )]
		public bool SnapRotate
		{
			get { return snapRotate; }
			set { snapRotate = value; }
		}

		[Category( "Snap" )]
		[DisplayName( "Scale Snap On" )]
		public bool SnapScale
		{
			get { return snapScale; }
			set { snapScale = value; }
		}

		protected override bool OnIsAllowOK()
		{
			// MoveSnap, RotateSnap and ScaleSnap come from the base class; a step of 0 passes.
			return MoveSnap >= 0 && RotateSnap >= 0 && ScaleSnap >= 0;
		}

		protected override void OnOK()
		{
			GizmoConfig.snapMove = snapMove;
			GizmoConfig.snapRotate = snapRotate;
			GizmoConfig.snapScale = snapScale;
			base.OnOK();
		}
	}
}
