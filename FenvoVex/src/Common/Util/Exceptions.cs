using System;

namespace FenvoVex.Common.Util
{
    /// <summary>
    /// The device has no internet connection, so the server was not called.
    /// </summary>
    public class NoInternetException : Exception
    {
        public NoInternetException() { }

        public NoInternetException(string message) : base(message) { }

        public NoInternetException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// No access token could be obtained: the user's session has expired and they must sign in again.
    /// </summary>
    public class TokenFetchException : Exception
    {
        public TokenFetchException() { }

        public TokenFetchException(string message) : base(message) { }

        public TokenFetchException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The server refused access (the user no longer has access to the hub).
    /// </summary>
    public class NoAccessException : Exception
    {
        public NoAccessException() { }

        public NoAccessException(string message) : base(message) { }

        public NoAccessException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The hub, zone or appliance asked for no longer exists on the server.
    /// </summary>
    public class ItemNoLongerExistsException : Exception
    {
        public ItemNoLongerExistsException() { }

        public ItemNoLongerExistsException(string message) : base(message) { }

        public ItemNoLongerExistsException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The hub or an appliance did not reply to a command in time.
    /// </summary>
    public class DeviceDidNotReplyException : Exception
    {
        public DeviceDidNotReplyException() { }

        public DeviceDidNotReplyException(string message) : base(message) { }

        public DeviceDidNotReplyException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// No system browser is available for the interactive sign-in.
    /// </summary>
    public class SystemBrowserNotAvailableException : Exception
    {
        public SystemBrowserNotAvailableException() { }

        public SystemBrowserNotAvailableException(string message) : base(message) { }

        public SystemBrowserNotAvailableException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Writing one or more BLE characteristics of the hub failed.
    /// </summary>
    public class CharacteristicFailedWriteException : Exception
    {
        public CharacteristicFailedWriteException() { }

        public CharacteristicFailedWriteException(string message) : base(message) { }

        public CharacteristicFailedWriteException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Bluetooth is switched off on the phone.
    /// </summary>
    public class BluetoothNotSwitchedOnException : Exception
    {
        public BluetoothNotSwitchedOnException() { }

        public BluetoothNotSwitchedOnException(string message) : base(message) { }

        public BluetoothNotSwitchedOnException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The hub has removed its bond with the phone, so pairing must be done again.
    /// </summary>
    public class PeerRemovedBondException : Exception
    {
        public PeerRemovedBondException() { }

        public PeerRemovedBondException(string message) : base(message) { }

        public PeerRemovedBondException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The BLE MTU negotiation with the hub timed out.
    /// </summary>
    public class MtuTimeoutException : Exception
    {
        public MtuTimeoutException() { }

        public MtuTimeoutException(string message) : base(message) { }

        public MtuTimeoutException(string message, Exception innerException) : base(message, innerException) { }
    }
}
