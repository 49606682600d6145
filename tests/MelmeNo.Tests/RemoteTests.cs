/*
 * Serializes the remote records with BinaryFormatter into memory and reads them back, checking
 * that every camera field survives, that hitbox flags left unset stay false and that Speed keeps
 * its fractional value.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using MelmeNo.Remote;
using Xunit;

namespace MelmeNo.Tests
{
    public class RemoteTests
    {
        private static T RoundTrip<T>(T value)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, value);
                // Rewinds the stream so Deserialize starts from the first byte written.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void RecordsRoundTripThroughTheFormatter()
        {
            var camera = RoundTrip(new CameraInformationModel { PositionX = 1, PositionY = 2, PositionZ = 3, TargetX = 4, TargetY = 5, TargetZ = 6, Roll = 7, Zoom = 8 });
            Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { camera.PositionX, camera.PositionY, camera.PositionZ, camera.TargetX, camera.TargetY, camera.TargetZ, camera.Roll, camera.Zoom });

            var hitbox = RoundTrip(new HitboxInformationModel { HurtBoxes = true, ProximityBoxes = true, PositionBoxes = true, Speed = 1.5 });
            Assert.True(hitbox.HurtBoxes && hitbox.ProximityBoxes && hitbox.PositionBoxes);
            // Only the flags set above may come back true.
            Assert.False(hitbox.StrikeBoxes || hitbox.DebugData || hitbox.ThrowBoxes);
            Assert.Equal(1.5, hitbox.Speed);
        }
    }
}
