/*
 * Result codes and result types that modules return; each code divided by 1000 gives its
 * ResultType value, so PAY_FAIL 6002 maps to PAY 6.
 */
namespace BridaBex.Wrappers.Anyi
{

    /**
	 * 各个模块返回的结果CODE
 */
    public enum ResultCode
    {
        INIT_SUCC = 1000,
        UPDATE_SUCC = 2000,
        LOGIN_SUCC = 3000,
        LOGIN_FAIL = 3001,
        LOGOUT_SUCC = 4000,
        /// <summary>
        /// The four payment outcomes share the 6000 block, differing only in the last digit.
        /// </summary>
        PAY_SUCC = 6000,
        PAY_CANCEL = 6001,
        PAY_FAIL = 6002,
        PAY_WAIT = 6003,
        DESTROY_SUCC = 8000
    }

    /**
	 * 返回的结果TYPE
 */
    public enum ResultType
    {
        INITIALIZE = 1,
        UPDATE = 2,
        LOGIN = 3,
        LOGOUT = 4,
        PAY = 6,
        DESTROY = 8
    }
}
