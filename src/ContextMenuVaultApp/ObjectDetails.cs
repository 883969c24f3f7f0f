namespace ContextMenuVaultApp
{
    using System.Runtime.Serialization;

    [DataContract()]
    public class ObjectDetails
    {
        /// <summary>
        /// Gets or sets the object identifier.
        /// </summary>
        /// <value>
        /// The object identifier.
        /// </value>
        [DataMember(Name = "ObjectID")]
        public string ObjectID { get; set; }

        /// <summary>
        /// Gets or sets the type of the object.
        /// </summary>
        /// <value>
        /// The type of the object.
        /// </value>
        [DataMember(Name = "ObjectTypeID")]
        public string ObjectTypeID { get; set; }

        /// <summary>
        /// Gets or sets the objectver.
        /// </summary>
        /// <value>
        /// The objectver.
        /// </value>
        [DataMember(Name = "Objectver")]
        public string Objectver { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        [DataMember(Name = "Action")]
        public string Action { get; set; }

        /// <summary>
        /// Gets or sets the name of the action.
        /// </summary>
        /// <value>
        /// The name of the action.
        /// </value>
        [DataMember(Name = "ActionName")]
        public string ActionName { get; set; }

        /// <summary>
        /// Gets or sets the type of the action.
        /// </summary>
        /// <value>
        /// The type of the action.
        /// </value>
        [DataMember(Name = "ActionTypeID")]
        public string ActionTypeID { get; set; }

        /// <summary>
        /// Gets or sets the class identifier.
        /// </summary>
        /// <value>
        /// The class identifier.
        /// </value>
        [DataMember(Name = "ClassID")]
        public string ClassID { get; set; }
    }
}
