/*
 * Builds and formats error records for the TCP layer. Each factory overload funnels into the
 * four-argument From and fills in what it omits with SocketError.Success, the default ErrorCode
 * and an empty reason. The exception overload sets both Category and Detail to ErrorCode.Exception
 * and keeps only the exception message. Success is one shared static instance, so changing its
 * settable properties changes it for every holder.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace BackEnd.Tcp
{
    public class ErrorInfo
    {
        public ErrorCode Category { get; set; }

        public ErrorCode Detail { get; set; }

        public SocketError SocketErrorCode { get; set; }

        public string Reason { get; set; }

        public override string ToString()
        {
            // Formats all four parts in a fixed order. A null Reason shows as empty text, because
            // string.Format writes null arguments that way.
            return string.Format("Category: {0}, Detail: {1}, SocketError: {2}, Reason: {3}", 
                Category.ToString (),
                Detail.ToString (),
                SocketErrorCode.ToString (),
                Reason);
        }

        public static ErrorInfo From(ErrorCode category)
        {
            return From (
                 SocketError.Success,
                 category,
                 default(ErrorCode), 
                 string.Empty);
        }

        public static ErrorInfo From(ErrorCode category, string reason)
        {
            return From(
                 SocketError.Success,
                 category,
                 default(ErrorCode), 
                 reason);
        }

        public static ErrorInfo From(ErrorCode category, ErrorCode detail)
        {
            return From (
                    SocketError.Success,
                    category,
                    detail, 
                    string.Empty);
        }

        public static ErrorInfo From(ErrorCode category, ErrorCode detail, string reason)
        {
            return From(
                    SocketError.Success,
                    category,
                    detail, 
                    reason);
        }

        public static ErrorInfo From(SocketError sockError, ErrorCode category, string reason)
        {
            return From (
                sockError,
                category,
                default(ErrorCode), 
                reason);
        }

        /// <summary>
        /// This is the one place where an instance is built from explicit parts, and every other
        /// overload except the exception one routes here.
        /// </summary>
        public static ErrorInfo From(SocketError sockError, ErrorCode category, ErrorCode detail, string reason)
        {
            var errorinfo = new ErrorInfo
            {
                  SocketErrorCode = sockError,
                  Category = category,
                  Detail = detail,
                  Reason = reason
            };
            return errorinfo;
        }

        public static ErrorInfo From(System.Exception e)
        {
            // Keeps only e.Message and drops the stack trace and inner exceptions. A null e throws
            // NullReferenceException.
            var eooroinfo = new ErrorInfo
            {
                SocketErrorCode = SocketError.Success,
                Category = ErrorCode.Exception,
                Detail = ErrorCode.Exception,
                Reason =e.Message
            };
            return eooroinfo;
        }

        /// <summary>
        /// A single static object is returned to every caller that asks for success, so it should
        /// be treated as read-only.
        /// </summary>
        public static readonly ErrorInfo Success = new ErrorInfo {
            Category = ErrorCode.Success,
            Detail = ErrorCode.Success,
            SocketErrorCode = SocketError.Success,
            Reason = string.Empty
        };
    }
}
