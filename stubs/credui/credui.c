/*
 * Stand-in for Windows' credui.dll on Linux: not the real credential prompt, only the two functions
 * that WfsCommunicate calls, with the signatures of its P/Invoke declarations (ANSI strings).
 * The prompt names the target host on stderr and reads a user name line and a password line from
 * standard input. examples/WfsExample builds it as libcredui.dll.so, where .NET looks for "credui.dll".
 */
#include <stdio.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_CANCELLED 1223

static int read_line(const char *prompt, char *buffer, unsigned int size)
{
    fputs(prompt, stderr);
    memset(buffer, 0, size);
    if (NULL == fgets(buffer, (int)size, stdin))
    {
        return 0;
    }
    buffer[strcspn(buffer, "\r\n")] = '\0';
    return 1;
}

int CredUIPromptForCredentials(void *credUI, const char *targetName, void *reserved, unsigned int authError,
    char *userName, unsigned int userNameMaxChars, char *password, unsigned int passwordMaxChars, int *save, unsigned int flags)
{
    fprintf(stderr, "Sign in to %s\n", targetName);
    if (!read_line("User name: ", userName, userNameMaxChars) || !read_line("Password: ", password, passwordMaxChars))
    {
        return ERROR_CANCELLED;
    }
    return NO_ERROR;
}

int CredUIConfirmCredentials(const char *targetName, int confirm)
{
    return NO_ERROR;
}
