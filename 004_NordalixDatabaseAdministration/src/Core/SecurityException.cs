/*
 * Base exception for security-rule violations. The constructor that takes only an inner exception
 * reuses that exception's message.
 */
using System;
namespace Nordalix.Database.Administration.Core {
  public class SecurityException : Exception {
    public SecurityException(string message) : base(message) {
    }
    public SecurityException(Exception innerException)
        : base(innerException.Message, innerException) {
    }
    public SecurityException(string message, Exception innerException)
        : base(message, innerException) {
    }
  }
}
