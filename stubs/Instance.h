/*
 * Part of the stand-ins of the two native libraries (see MC7Codegenerator.c and PlusOptimizer.c):
 * every handle that a stand-in hands out points to a struct that starts with an Instance, whose
 * release function ReleaseInstance calls. Each stand-in that includes this exports its own
 * ReleaseInstance.
 */
#ifndef INSTANCE_H
#define INSTANCE_H

#include <stdlib.h>

typedef struct Instance
{
    void (*release)(struct Instance *self);
} Instance;

static inline void *NewInstance(size_t size, void (*release)(Instance *self))
{
    Instance *instance = calloc(1, size);
    instance->release = release;
    return instance;
}

/* The release function of an instance that holds nothing else to free. */
static inline void FreeInstance(Instance *self)
{
    free(self);
}

void ReleaseInstance(Instance *instance)
{
    if (instance != NULL)
    {
        instance->release(instance);
    }
}

#endif
