/*
 * Lists the camera distances a message can name: Me, Near and Far.
 */
namespace Assets.Scripts.Messaging.Data
{
    public enum CameraDistance
    {
        Me,
        Near,
        Far
    }
}
