using System;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// An object of the layout that steps and rows refer to by Id: copies with the same Id are equal
    /// </summary>
    public abstract class DomainObject
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public override bool Equals(object obj)
        {
            return obj is DomainObject other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public static bool operator ==(DomainObject a, DomainObject b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(DomainObject a, DomainObject b)
        {
            return !(a == b);
        }
    }
}
