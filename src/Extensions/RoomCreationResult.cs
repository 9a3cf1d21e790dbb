namespace SelsaVex.Extensions
{
    /// <summary>
    /// What CreateRooms did: the name and phase given to the new rooms, and how many were placed
    /// on each level, lowest level first.
    /// </summary>
    public class RoomCreationResult
    {
        public string DefaultRoomName { get; } = "velvono room";
        public string PhaseName { get; }
        public List<(string levelName, int count)> NumRoomsCreatedByLevel { get; } = new List<(string levelName, int count)>();

        public RoomCreationResult(string phaseName)
        {
            PhaseName = phaseName;
        }
    }

    /// <summary>
    /// Stops room creation with a message for the user.
    /// </summary>
    public class RoomCreationException : Exception
    {
        public RoomCreationException(string message) : base(message) { }
    }
}
