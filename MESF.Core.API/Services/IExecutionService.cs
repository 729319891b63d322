/*
 * Contract for running a stored-procedure request and returning its result sets.
 */
using MESF.Core.API.Models;

namespace MESF.Core.API.Services;

public interface IExecutionService {
    ExecuteResponse ExecuteWithoutUser(ExecuteRequest request);
}
