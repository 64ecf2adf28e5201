/* Stand-in for the SDK's native Repository (not available here): only the functions that the
   module's repository map calls. A Repository is a handle to a RepositoryImpl and the count that
   its copies share; the last copy to go frees both. */
#include <stdlib.h>

#if defined(__i386__)
#define THISCALL __attribute__((thiscall))
#else
#define THISCALL
#endif

typedef struct RepositoryImpl {
    int data;
} RepositoryImpl;

typedef struct Repository {
    RepositoryImpl *impl;
    int *copies;
} Repository;

THISCALL Repository *ConstructRepository(Repository *self)
{
    self->impl = calloc(1, sizeof *self->impl);
    self->copies = malloc(sizeof *self->copies);
    *self->copies = 1;
    return self;
}

/* The copy form: its own entry point, since C cannot overload ConstructRepository. */
THISCALL Repository *ConstructRepositoryCopy(Repository *self, const Repository *other)
{
    *self = *other;
    ++*self->copies;
    return self;
}

THISCALL void DestroyRepository(Repository *self)
{
    if (--*self->copies == 0) {
        free(self->impl);
        free(self->copies);
    }
}
