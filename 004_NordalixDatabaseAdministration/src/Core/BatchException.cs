namespace Nordalix.Database.Administration.Core
{
    using System;

    /// <summary>
    /// Represents an exception during batch handling.
    /// </summary>
    public class BatchException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public BatchException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public BatchException(string message, Exception innerException)
            : base(string.Format("{0}\n{1}", message, innerException), innerException)
        {
        }
    }

    /// <summary>
    /// Exception thrown when there is a problem creating batch xml.
    /// </summary>
    public class CreateBatchXmlException : BatchException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateBatchXmlException"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="id">The id.</param>
        /// <param name="state">The state.</param>
        /// <param name="innerException">The inner exception.</param>
        public CreateBatchXmlException(string owner, int id, ItemState state, Exception innerException)
            : base(string.Format("Failed to create batch xml for '{0}' item with id '{1}' and state '{2}'.", owner, id, state.ToString()), innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateBatchXmlException"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="id">The id.</param>
        /// <param name="state">The state.</param>
        /// <param name="attribute">The attribute.</param>
        /// <param name="innerException">The inner exception.</param>
        public CreateBatchXmlException(string owner, int id, ItemState state, string attribute, Exception innerException)
            : base(string.Format("Failed to create batch xml for the {3} attribute on the '{0}' item with id '{1}' and state '{2}'.", owner, id, state.ToString(), attribute), innerException)
        {
        }
    }

    /// <summary>
    /// Exception thrown when there is a problem applying a batch.
    /// </summary>
    public class ExecuteBatchException : BatchException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExecuteBatchException" /> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public ExecuteBatchException(Exception innerException)
            : base(innerException)
        {
        }
    }
}
