namespace Projector_Data_Cloning_Application
{
    /// <summary>
    /// Column and row-item indices of the projector list, in the order Main() adds the columns.
    /// </summary>
    public static class Class
    {
        public enum ProjectorList_Column
        {
            Checkbox = 0,
            Name,
            Model,
            IPAddress,
            Status,
            Lock_Status,
        }

        public enum ProjectorList_Row
        {
            Checkbox = 0,
            Name,
            Model,
            IPAddress,
            Status,
            Lock_Status,
        }
    }
}
