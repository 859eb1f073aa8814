// Stands in for Windows advapi32: the logon and impersonation calls before network-share writes; the share is a local folder, so each succeeds.
int LogonUser(const char *user, const char *domain, const char *pwd, int type, int provider, void **token)
{
    *token = (void *)1;
    return 1;
}

int ImpersonateLoggedOnUser(void *token) { return 1; }

int RevertToSelf(void) { return 1; }
