// Stand-in for the framework's results: a plain replacement written from its callers.
using System;

namespace Welririx.Core {
  public enum ResultSeverity { Success, Warning, Critical }

  /// <summary>
  /// The outcome of an operation: a code, a severity and a message.
  /// </summary>
  public class Result {
    public Result(long code, ResultSeverity severity, string message) {
      Code = code;
      Severity = severity;
      Message = message;
    }

    /// <summary>
    /// A new successful result each time.
    /// </summary>
    public static Result Success {
      get { return new Result(0, ResultSeverity.Success, String.Empty); }
    }

    public long Code { get; private set; }
    public ResultSeverity Severity { get; private set; }
    public string Message { get; private set; }
    public bool HasFailed { get { return Severity == ResultSeverity.Critical; } }
    public bool IsSuccess { get { return !HasFailed; } }

    /// <summary>
    /// The more severe side's code and severity (the left on a tie), and both messages.
    /// </summary>
    public static Result operator +(Result left, Result right) {
      Result worse = right.Severity > left.Severity ? right : left;
      string message = String.IsNullOrEmpty(left.Message) ? right.Message
        : String.IsNullOrEmpty(right.Message) ? left.Message : left.Message + Environment.NewLine + right.Message;
      return new Result(worse.Code, worse.Severity, message);
    }
  }

  public class ResultException : Exception {
    public ResultException(Result result) : base(result.Message) {
      Result = result;
    }

    public Result Result { get; private set; }
  }
}
