using System;

namespace Newtonsoft.Json
{
    /// <summary>
    /// Instructs the <see cref="JsonSerializer"/> to always serialize the <see cref="T:System.Collections.Generic.IEnumerable`1"/> or array as an array.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class JsonArrayAttribute : JsonContainerAttribute
    {
        /// <summary>
        /// Defaults to false. Only the bool constructor or the setter changes it.
        /// </summary>
        private bool _allowNullItems;

        /// <summary>
        /// Gets or sets a value indicating whether null items are allowed in the array.
        /// </summary>
        /// <value><c>true</c> if null items are allowed in the array; otherwise, <c>false</c>.</value>
        public bool AllowNullItems
        {
            get { return _allowNullItems; }
            set { _allowNullItems = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class.
        /// </summary>
        public JsonArrayAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class with a flag indicating whether null items are allowed in the collection.
        /// </summary>
        /// <param name="allowNullItems"><c>true</c> if null items are allowed in the collection; otherwise, <c>false</c>.</param>
        public JsonArrayAttribute(bool allowNullItems)
        {
            // The id constructor leaves this false, so combining an id with null items also
            // requires setting AllowNullItems.
            _allowNullItems = allowNullItems;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class with the specified container Id.
        /// </summary>
        /// <param name="id">The container Id.</param>
        public JsonArrayAttribute(string id) : base(id)
        {
        }
    }
}
