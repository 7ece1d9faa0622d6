/*
 * Holds one falling two-half piece whose public desired position and rotation are targets that it
 * eases toward on every frame. update turns frame time, acceleration and the level multiplier into
 * a fall speed for UpdateRotationAndPositions. That method lerps sideways position and rotation,
 * drops Y while the piece is active, pulls the camera target down and rebuilds a box for each
 * half. The boxes sit at the target column and orientation, not the animated ones.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Media;

namespace Tetris_Trial {
	public class BlockInstance {
		public KeyboardState previousState;
		public KeyboardState currentState;

		GamePadState GamePadPrevious;
		GamePadState GamePadCurrent;

		private Vector3 position = new Vector3(0, GlobalValues.MaxHeight, 0);
		private Vector3 prevPosition = new Vector3(0, GlobalValues.MaxHeight, 0);


		public Vector3 desiredPosition = new Vector3(0, 0, 0);
		public Vector3 mydesiredPosition;

		float acceleration = 1.0f;
		public Vector3 rotations = Vector3.Zero;
		public Vector3 desiredrotation = Vector3.Zero;

		private Matrix rotation = Matrix.CreateRotationY(MathHelper.ToRadians(90f));
		public float finalPosition;

		public BoundingBox bb;
		public BoundingBox bb1;
		public BoundingBox bb2;
		public bool IsActive = true;
		public bool IsSettled;
		public bool IsRotated;
		int rowNum = 8;

		Random rnd = new Random();
		float posoffset=544;

		public GlobalValues.blockType MyType;

		public enum MySize { half1, half2, full }


		public MyBB mybb;
		public Vector3 half1Pos;
		public Vector3 half2Pos;
		int typeIndex;

		public int TypeIndex {
			get{return typeIndex;}
		}

		public int Half1Collumn;
		public int Half2Collumn;
		public int Half1Row;
		public int Half2Row;

		public MyBB mybb1;
		public MyBB mybb2;
		public Vector3 meshOffset = Vector3.Zero;

		public MySize mysize = MySize.full;
		public float TakeAway;
		public Vector3 Position {
			get { return position; }
			set {
				position = value;
			}
		}

		public Vector3 PrevPosition {
			get { return prevPosition; }
		}

		public Matrix Rotation {
			get {
				return rotation;
			}
		}

		public float Acceleration {
			get { return acceleration; }
			set {
				acceleration = value;
			}
		}

		/// <summary>
		/// Adding offset to both position and target keeps the 1728 vertical gap, and giving both Z
		/// rotations zRot means the piece starts without a spin.
		/// </summary>
		public BlockInstance(int type, Vector3 offset,float zRot, GlobalValues.blockType thetype) {
			previousState = Keyboard.GetState();
			rowNum = 8;
			typeIndex = type;
			Camera.rotationPoint = desiredrotation.Y;
			position += offset;
			desiredPosition += offset;

			desiredrotation.Z = zRot;
			rotations.Z = zRot;

			MyType = thetype;
		}


		/// <summary>
		/// Random.Next excludes its upper bound, so LevelType 1 gives 1, 2 gives 1–2, 3 gives 1–3
		/// and 4 gives 1–4; other values leave rand at 0 and change nothing.
		/// </summary>
		private void GetInitialPosition() {
			int rand = 0;
			if (GlobalValues.LevelType == 1) {
				rand = 1;
			}
			if (GlobalValues.LevelType == 2) {
				rand = rnd.Next(1, 3);
			}
			if (GlobalValues.LevelType == 3) {
				rand = rnd.Next(1, 4);
			}
			if (GlobalValues.LevelType == 4) {
				rand = rnd.Next(1, 5);
			}

			if (rand == 1) {
				desiredrotation = Vector3.Zero;
				rotation = Matrix.CreateRotationY(MathHelper.ToRadians(0));
			}
			if (rand == 2) {
				desiredrotation.Y = 90;
				rotation = Matrix.CreateRotationY(MathHelper.ToRadians(90));
				position.Z -= posoffset;
				desiredPosition.Z -= posoffset;
			}
			if (rand == 3) {
				desiredrotation.Y = 180;
				rotation = Matrix.CreateRotationY(MathHelper.ToRadians(180));
				position.Z -= posoffset;
				desiredPosition.Z -= posoffset;
			}
			if (rand == 4) {
				desiredrotation.Y = 270;
				rotation = Matrix.CreateRotationY(MathHelper.ToRadians(270));
				position.Z -= posoffset;
				desiredPosition.Z -= posoffset;
			}
		}

		private void UpdateRotationAndPositions(float speed) {

			// A lerp only covers a fraction of the gap, so within one unit the value snaps to its
			// target.
			if (rotations.Z - desiredrotation.Z < 1f && rotations.Z - desiredrotation.Z > -1f && rotations.Z - desiredrotation.Z != 0) {
				rotations.Z = desiredrotation.Z;
			}
			if (desiredPosition.X - prevPosition.X < 1f && desiredPosition.X - prevPosition.X > -1f && desiredPosition.X != prevPosition.X) {
				prevPosition.X = desiredPosition.X;
			}

			// Y is saved and the position is reset to prevPosition, which has no mesh offset, so
			// the offset added below does not pile up across frames.
			float savedY = position.Y;
			Position = prevPosition;

			// Moves 5% of the remaining gap per call, so an X gap of 100 becomes 95 and then
			// 90.25; rotation moves 10%.
			Position = Vector3.Lerp(Position, desiredPosition, 0.05f);
			rotations = Vector3.Lerp(rotations, desiredrotation, 0.1f);

			prevPosition = Position;
			position += Vector3.Transform(meshOffset, rotation);
			mydesiredPosition = desiredPosition + Vector3.Transform(meshOffset, rotation);
			// The lerped Y is discarded, so vertical motion comes only from the saved Y minus
			// speed, and an inactive piece keeps its Y.
			if (IsActive)
			position.Y = savedY - speed;
		else
			position.Y = savedY;
			// TakeAway is worked off one unit per update, so a value of 3 lowers Y by 3 over three
			// updates.
			if (TakeAway >0) {
				TakeAway -- ;
				position.Y --;
			}
			else if (TakeAway < 0) {
				TakeAway ++ ;
				position.Y ++;
			}

			// The camera target follows only once the active piece is more than 200 below it.
			if (Position.Y < Camera.DesiredCameraPosition.Y - 200 && IsActive) {
				Camera.DesiredCameraPosition.Y = Position.Y;
				Camera.DesiredLookAt.Y = Position.Y;
			}

			rotation = Matrix.CreateRotationX(MathHelper.ToRadians(rotations.X)) *
					   Matrix.CreateRotationY(MathHelper.ToRadians(rotations.Y)) *
					  Matrix.CreateRotationZ(MathHelper.ToRadians(rotations.Z));

			// Built from the desired angles, so the boxes use the final orientation while the
			// drawn piece is still turning.
			Matrix desiredRotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(desiredrotation.X)) *
				   Matrix.CreateRotationY(MathHelper.ToRadians(desiredrotation.Y)) *
				  Matrix.CreateRotationZ(MathHelper.ToRadians(desiredrotation.Z));
			Vector3 halfOffset = new Vector3(32, 0, 0);

			half1Pos = Position - Vector3.Transform(halfOffset, rotation);
			half2Pos = Position + Vector3.Transform(halfOffset, rotation);

			// The box centres are the target X/Z plus or minus 32 along the target orientation, at
			// the current Y less any pending TakeAway.
			Vector3 box1Centre = new Vector3(mydesiredPosition.X, Position.Y - TakeAway, mydesiredPosition.Z) - Vector3.Transform(halfOffset, desiredRotationMatrix);
			Vector3 box2Centre = new Vector3(mydesiredPosition.X, Position.Y - TakeAway, mydesiredPosition.Z) + Vector3.Transform(halfOffset, desiredRotationMatrix);

			// A half-extent of 64/32 = 2 makes each box 4 units across.
			bb1.Max = box1Centre + new Vector3(64.0f / 32.0f);
			bb1.Min = box1Centre - new Vector3(64.0f / 32.0f);

			bb2.Max = box2Centre + new Vector3(64.0f / 32.0f);
			bb2.Min = box2Centre - new Vector3(64.0f / 32.0f);

			// When only one half remains, both boxes copy that half.
			if (mysize == MySize.half1) {
				bb2 = bb1;
			}
			if (mysize == MySize.half2) {
				bb1 = bb2;
			}
			mybb1.bb = bb1;
			mybb2.bb = bb2;
		}
		
		public void update(GameTime gametime) {
			// At 60 frames per second, with acceleration 1 and multiplier 1, speed is about 1.67
			// units per frame.
			float speed = (float) gametime.ElapsedGameTime.TotalSeconds * 100 * acceleration * GlobalValues.currentLevelSpeedMultiplier;

			UpdateRotationAndPositions(speed);
			if (IsActive == false) {
				return;
			}

			// Decays by 0.05 per active update while above 1, so 2 falls back to about 1 after
			// roughly 20 frames and may stop slightly below 1.
			if (acceleration > 1) {
				acceleration -= 0.05f;
			}
		}
	}
}
