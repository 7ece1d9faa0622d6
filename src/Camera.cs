/*
 * The level's camera. It eases toward DesiredCameraPosition and DesiredLookAt, which the falling and
 * settling blocks move, and turns about the look-at point by rotX degrees, which the pause screen raises.
 */
using System;
using Microsoft.Xna.Framework;

namespace Tetris_Trial
{
    public class Camera : GameComponent
    {
        public static Matrix View;
        public static Matrix Projection;
        public static Vector3 CameraPosition;
        public static Vector3 DesiredCameraPosition;
        public static Vector3 DesiredLookAt;
        public static float rotationPoint;

        public float rotX;
        Vector3 position;
        Vector3 lookAt;

        public Camera(Game game)
            : base(game)
        {
            position = new Vector3(0, GlobalValues.MaxHeight, -1000);
            lookAt = new Vector3(0, GlobalValues.MaxHeight, 0);
            CameraPosition = position;
            DesiredCameraPosition = position;
            DesiredLookAt = lookAt;
        }

        public override void Update(GameTime gameTime)
        {
            // The same easing as the menu: 2.5% of the gap for the position, 10% for the look-at.
            position = Vector3.Lerp(position, DesiredCameraPosition, 0.025f);
            lookAt = Vector3.Lerp(lookAt, DesiredLookAt, 0.1f);

            Matrix orbit = Matrix.CreateRotationY(MathHelper.ToRadians(rotX + rotationPoint));
            CameraPosition = lookAt + Vector3.Transform(position - lookAt, orbit);

            View = Matrix.CreateLookAt(CameraPosition, lookAt, Vector3.Up);
            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), GlobalValues.aspect, 0.1f, 4000);
            base.Update(gameTime);
        }
    }
}
