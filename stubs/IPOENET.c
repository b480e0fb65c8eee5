/* Stand-in for IPOENET.dll, the PoE card's register and interrupt library (a device's driver, which
 * can't be had). Each card, found by its slot value, keeps 256 16-bit registers and one interrupt
 * setting per port (0 to 3). Values read back are written as 2 bytes, little-endian. */
#include <stdbool.h>
#include <stddef.h>
#include <stdint.h>

#define CARDS 8
#define PORTS 4
#define REGISTERS 256

typedef struct
{
    int slot, used;
    uint16_t reg[REGISTERS], enable[PORTS], parameters[PORTS];
} card_t;

static card_t cards[CARDS];

/* A card answers at a slot value with the EBus (bit 16) or SMBus (bit 17) flag. */
static card_t *find(int slot)
{
    if (!(slot & 0x30000))
        return NULL;
    for (int i = 0; i < CARDS; i++)
        if (!cards[i].used || cards[i].slot == slot)
        {
            cards[i].used = 1;
            cards[i].slot = slot;
            return &cards[i];
        }
    return NULL;
}

static void put16(uint8_t *out, uint16_t value)
{
    out[0] = value & 0xff;
    out[1] = value >> 8;
}

bool iPOE_set_register_value(void *h, int slot, uint16_t addr, uint16_t data)
{
    card_t *c = find(slot);
    if (!c || addr >= REGISTERS)
        return false;
    c->reg[addr] = data;
    return true;
}

bool iPOE_get_register_value(void *h, int slot, uint16_t addr, uint8_t *data)
{
    card_t *c = find(slot);
    if (!c || addr >= REGISTERS)
        return false;
    put16(data, c->reg[addr]);
    return true;
}

int iPOE_set_interrupt_setting(void *h, int slot, int port, uint16_t enable, uint16_t parameters)
{
    card_t *c = find(slot);
    if (!c || port < 0 || port >= PORTS)
        return 0;
    c->enable[port] = enable;
    c->parameters[port] = parameters;
    return 1;
}

int iPOE_get_interrupt_setting(void *h, int slot, int port, uint8_t *enable, uint8_t *parameters)
{
    card_t *c = find(slot);
    if (!c || port < 0 || port >= PORTS)
        return 0;
    put16(enable, c->enable[port]);
    put16(parameters, c->parameters[port]);
    return 1;
}

/* The simulated card raises no interrupt, so no port has a pending flag to clear. */
bool iPOE_clear_interrupt(void *h, int slot, int port)
{
    return find(slot) && port >= 0 && port < PORTS;
}
