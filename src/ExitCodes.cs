/*
 * Assigns the fixed process exit codes 1, 2 and 3 to three named conditions.
 */
namespace RenbeLor
{
	enum ExitCodes { DIRECTORY_NOT_FOUND = 1, OTHER_EXCETION = 2, SZ7CLINET_NOT_INSTALLED = 3 };
}
