using System.Diagnostics;

namespace Contracts
{
    /// <summary>
    /// Параметры события ошибки для клиентского устройства
    /// </summary>
    public class ErrorRaisedEventArgs
    {
        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string ErrorText { get; set; }
        /// <summary>
        /// Имя метода, вызвавшего ошибку
        /// </summary>
        public string MethodName { get; set; }
        /// <summary>
        /// Message is formatted with string.Format, so literal braces in the text must be doubled
        /// or Format throws.
        /// </summary>
        public ErrorRaisedEventArgs(string messagetext, params object[] args) :
            this(string.Format(messagetext, args))
        { }
        public ErrorRaisedEventArgs(string messagetext = "")
        {
            ErrorText = messagetext;
            // The first frame outside this class's constructors is the caller that raised the error.
            MethodName = new StackTrace(1).GetFrames().First(f => f.GetMethod().DeclaringType != typeof(ErrorRaisedEventArgs)).GetMethod().Name;
        }
    }
}
