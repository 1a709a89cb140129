namespace RennoVik.SSO.Utils.Exceptions.Extensions;

/// <summary>
/// Errors index
/// </summary>
public enum PlatformErrors
{
    /// <summary>
    /// no error
    /// </summary>
    None = 0,

    /// <summary>
    /// Failed request
    /// </summary>
    Failed = 1,

    /// <summary>
    /// Merchant is wrong
    /// </summary>
    InvalidMerchant = 10,

    /// <summary>
    /// Currency symbol is wrong
    /// </summary>
    InvalidCurrency = 20,

    /// <summary>
    /// Amount is wrong
    /// </summary>
    InvalidAmount = 30,

    /// <summary>
    /// Codes below 500 step by ten, leaving room between groups; transaction codes fill 100 to 105
    /// and cache failures sit at 500 and 510.
    /// </summary>
    ErrorAuthenticate = 40,

    /// <summary>
    /// Invalid token
    /// </summary>
    InvalidToken = 50,

    /// <summary>
    /// Invalid phone format
    /// </summary>
    InvalidPhone = 60,

    /// <summary>
    /// KYC verification is already all set.
    /// </summary>
    KYCAlreadyValidated = 70,

    /// <summary>
    /// Transaction number is invalid
    /// </summary>
    TransactionNumberInvalid = 100,

    /// <summary>
    /// Transaction number is duplicated
    /// </summary>
    TransactionNumberDuplicate = 101,

    /// <summary>
    /// Transaction number can't be empty or null
    /// </summary>
    TransactionNumberEmpty = 102,

    /// <summary>
    /// General error in a transaction
    /// </summary>
    TransactionError = 103,

    /// <summary>
    /// Transaction request expired
    /// </summary>
    TransactionTimeout = 104,

    /// <summary>
    /// Transaction address is invalid
    /// </summary>
    TransactionAddressInvalid = 105,

    /// <summary>
    /// Unauthorized request
    /// </summary>
    UnAuthorizedRequest = 110,

    /// <summary>
    /// Cache item creation
    /// </summary>
    CacheAllocationFailed = 500,

    /// <summary>
    /// Cache lock failed
    /// </summary>
    CacheLockFailed = 510,

    /// <summary>
    /// General error
    /// </summary>
    GeneralError = 999,

    /// <summary>
    /// Unknown error
    /// </summary>
    UnknownError = 1000,

    /// <summary>
    /// From 1001 the codes run one after another, while 999 and 1000 stay for general and unknown
    /// errors.
    /// </summary>
    Exists = 1001,

    ActionDenied = 1002,

    /// <summary>
    /// Transaction exists
    /// </summary>
    AlreadyExists = 1003,

    Archive = 1004,

    BlacklistTransaction = 1005,

    Core = 1006,

    CoreSystem = 1007,

    ClientNotFound = 1008,

    /// <summary>
    /// Currency is doesn't match for a transaction
    /// </summary>
    CurrencyNot = 1009,

    /// <summary>
    /// Account is deactivated
    /// </summary>
    Deactivate = 1010,

    DebitAccountNotFound = 1011,

    /// <summary>
    /// No balance in account
    /// </summary>
    Debit = 1012,

    /// <summary>
    /// Entity exists
    /// </summary>
    Duplicate = 1013,

    ExcelParser = 1014,

    FileNotUploaded = 1015,

    FileSize = 1016,

    GeneralDefiner = 1017,

    InvalidFile = 1018,

    InvalidTime = 1019,

    Logout = 1020,

    /// <summary>
    /// General operation failed
    /// </summary>
    OperationFailed = 1021,

    /// <summary>
    /// An entity or required resource not found
    /// </summary>
    NotFound = 1022,

    /// <summary>
    /// Token is expired
    /// </summary>
    TokenExpired = 1023,

    /// <summary>
    /// Invalid or wrong input data
    /// </summary>
    WrongInputData = 1024,

    /// <summary>
    /// Highest code, so the next new member takes 1026. Every value is explicit, so reordering
    /// members is harmless, but renumbering changes each stored or compared code. None is zero and
    /// is also the default.
    /// </summary>
    TimeExpired = 1025,
}
