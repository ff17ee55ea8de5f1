/*
 * Tests the error-code layer and the Binary value type: each code maps to an exception type
 * carrying that code and a message of the form "Name (SCERRn): text postfix", and Binary compares
 * and hashes by content, with the default value equal to an empty one.
 */
using System;
using Starcounter.Database;
using Starcounter.ErrorCodes;
using Xunit;

public class ErrorAndBinaryTests
{
    /// <summary>
    /// 4273 has no exception type of its own here, so the factory is expected to fall back to the
    /// base DatabaseException.
    /// </summary>
    [Theory]
    [InlineData(4177u, typeof(SchemaCodeMismatchException))]
    [InlineData(4019u, typeof(NotATypeException))]
    [InlineData(8002u, typeof(TransactionConflictAbortException))]
    [InlineData(10002u, typeof(DatabaseNotFoundException))]
    [InlineData(4003u, typeof(NoTransactionAttachedException))]
    [InlineData(4273u, typeof(DatabaseException))]
    public void DatabaseExceptionFactoryGivesTheTypeOfTheCode(uint code, Type expected)
    {
        ErrorCode.SetExceptionFactory(new DatabaseExceptionFactory());
        var e = ErrorCode.ToException(code, "postfix");
        Assert.Equal(expected, e.GetType());
        Assert.Equal(code, ((DatabaseException)e).Code);
        Assert.Contains($"(SCERR{code}): ", e.Message);
        Assert.EndsWith(" postfix", e.Message);
    }

    [Fact]
    public void MessagesCarryTheNameOfTheCode()
    {
        Assert.Equal("ScErrUnsupportLiteral (SCERR7029): Literals are not supported in the query.", Starcounter.ErrorCodes.Error.ToMessage(7029));
        Assert.StartsWith("ScErrCantExecuteDDLTransactLocked (SCERR4266)", ErrorCode.ToException(4266).Message);
        var custom = ErrorCode.ToException(15003, "Type \"x\" not found", (m, e) => new NamedObjectNotFoundException("x", 15003, m));
        Assert.Equal("x", ((NamedObjectNotFoundException)custom).Name);
    }

    [Fact]
    public void BinaryEqualityAndHash()
    {
        var a = new Binary(new byte[] { 1, 2, 3 });
        var bytes = new byte[] { 1, 2, 3 };
        var b = new Binary(bytes);
        // Changed after b was built, so a == b below holds only if b does not see this write to
        // the array it was given.
        bytes[0] = 9;
        Assert.True(a == b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.NotEqual(a, new Binary(new byte[] { 1, 2 }));
        // default(Binary) must act as an empty Binary for equality, hash and Length alike.
        Assert.Equal(default(Binary), new Binary(new byte[0]));
        Assert.Equal(default(Binary).GetHashCode(), new Binary(new byte[0]).GetHashCode());
        Assert.Equal(0, default(Binary).Length);
    }
}
