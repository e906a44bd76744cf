namespace Cyrotor.Interfaces
{
    /// <summary>
    /// Lets a generic editor write a value into a record by property name.
    /// </summary>
    public interface ISetPropertyValue
    {
        void SetPropertyValue(string propertyName, object value);
    }
}
